/*
 * Lays a triangular grid of points over one triangular patch, projects it to polar angles, copies
 * it around the sphere sector by sector and turns the result into Rhino lines, curves or breps,
 * optionally stretched by a scale or trimmed to a cap. The code needs the constructor, then
 * ComputeFrequencyCounts, BuildVertexTable, an edge builder (BuildEdgeTable or BuildFilteredEdges)
 * and BuildFaceTable before any output method, because each step sizes or fills tables that the
 * next one indexes. Every output method loops over sectors from 0 up to the CountSubdivisions
 * value, or over sector 0 alone when computeCounts is false. For each sector it calls the
 * Rotate*Sector method for geoShape to rewrite rotatedVertices, then reads edges or faces from
 * that array. Loop counters such as outerIndex and innerIndex are instance fields that several
 * methods read and overwrite, so the order of calls inside loops matters as much as the build
 * order.
 */
using System;
using System.Collections.Generic;
using ZenviNia;
using ZenviNia.Tools.Geodesic;
using System.Linq;

/// <summary>
/// Every method reads and writes instance fields, its loop counters included, so an instance serves
/// one sequence of calls at a time. Vertex, edge and face tables are indexed from 1, and slot 0 is
/// never filled from the grid.
/// </summary>
class GeodesicMesh {
	//=========================================================
	internal class GridCoordinate {
		/// <summary>
		/// BuildVertexTable sets Alpha to the grid column, Beta to the row minus the column and
		/// Gamma to frequency minus the row, so the three always add up to frequency.
		/// </summary>
		internal long Alpha;
		internal long Beta;
		internal long Gamma;
	}
	//=========================================================
	private long outerIndex;
	/// <summary>
	/// These counters are fields, not locals. The output methods keep the sector in innerIndex and
	/// the edge or face in outerIndex, and ClipEdgeToBand reads both without taking them as
	/// parameters. Every Rotate*Sector overwrites outerIndex and may overwrite auxIndex, and
	/// RotateTetrahedronSector also resets itemIndex through FindPolarRingIndex, so none of them
	/// may be called while a caller is part way through a loop on those fields.
	/// </summary>
	private long innerIndex;
	private long auxIndex;
	private long itemIndex;
	/// <summary>
	/// Scratch Cartesian coordinates of the grid point BuildVertexTable is converting; they only
	/// live until that point's two angles are worked out.
	/// </summary>
	private double coordX;
	private double coordY;
	private double coordZ;
	/// <summary>
	/// Stretch factor for AdjustAzimuth and ComputeProjectedRadius. It is set only when
	/// settings.Scale is not 1, and it goes unused whenever a cap is on, because the constructor
	/// then clears hasScale.
	/// </summary>
	private double scaleFactor;
	private int colorIndex;
	// =========================================================
	internal long primaryCount;
	/// <summary>
	/// Grid row of the vertex FindMaxVertexAngle settles on. ClipEdgeToBand compares edge rows
	/// against it, so FindMaxVertexAngle has to run first for those comparisons to use a found row.
	/// </summary>
	internal long bestVertexIndex;
	internal bool hasCap;
	/// <summary>
	/// Cap span, taken from settings.Radius. The brep methods compare it with 2 * radius: equality
	/// means a cut at polar angle 90, and any other value is turned into a cutoff angle by
	/// ComputeCentralAngle.
	/// </summary>
	internal double capAngle;
	/// <summary>
	/// Base radius, filled from settings.Ratio. ComputeRadiusFromAngle uses it for capped points
	/// and ComputeCentralAngle uses it for the cutoff.
	/// </summary>
	internal double radius;
	internal long frequency;
	/// <summary>
	/// Number of points in a triangle grid with frequency subdivisions, (f+1)(f+2)/2. For f = 1 to
	/// 4 it is 3, 6, 10 and 15.
	/// </summary>
	internal long runningTotal;
	/// <summary>
	/// Triangle count of the full grid, f squared.
	/// </summary>
	internal long frequencySquared;
	/// <summary>
	/// Equals runningTotal + f² - 1, which is the edge count of the full grid (30 for f = 4). It
	/// also sizes edgePairs in both edge builders, whatever the class.
	/// </summary>
	internal long totalVertexCount;
	internal bool isRotationFixed;
	/// <summary>
	/// Taken from settings.IsNormalized. When false, every sector loop runs sector 0 only, which
	/// gives one copy of the patch instead of all the sectors CountSubdivisions lists.
	/// </summary>
	internal bool computeCounts;
	internal bool isSubdivided;
	/// <summary>
	/// True only when a scale other than 1 is given and no cap is on. It picks the AdjustAzimuth
	/// and ComputeProjectedRadius branch in every Rotate*Sector.
	/// </summary>
	internal bool hasScale;
	/// <summary>
	/// Class TWO counterpart of runningTotal, summed over frequency / 2 rows.
	/// </summary>
	internal long firstRingCount;
	internal long secondRingCount;
	/// <summary>
	/// Class TWO counterpart of totalVertexCount: firstRingCount + secondRingCount - 1, the edge
	/// count of the halved grid.
	/// </summary>
	internal long secondRingTotal;
	internal long stripCountB;
	internal long stripCountA;
	/// <summary>
	/// Edge count used in place of edgeCount by GetOrientedSegmentLines when triangle centres are
	/// skipped; it equals stripCountA + stripCountB - 1.
	/// </summary>
	internal long stripTotal;
	/// <summary>
	/// Taken from settings.Triangulate. When true, grid points whose Start + End is a multiple of 3
	/// are left out: the rotate methods do not rewrite them, BuildFilteredEdges gives them no
	/// edges, and strip counts replace edge counts.
	/// </summary>
	internal bool skipTriangleCenters;
	internal BuckyClassTYPE buckyClass;
	internal GeoTYPE geoShape;
	/// <summary>
	/// Index of the last grid row that BuildVertexTable fills. It is frequency for class ONE and
	/// frequency / 2 for class TWO, with integer division, so 5 gives 2.
	/// </summary>
	internal long halfFrequency;
	/// <summary>
	/// Number of grid points in use. Every per-vertex loop runs from 1 to this value, and each
	/// vertex table has this many entries plus slot 0.
	/// </summary>
	internal long vertexCount;
	internal long triangleCount;
	internal long edgeCount;
	/// <summary>
	/// Each table below stays null until its Build method allocates it. Reading one earlier fails
	/// on the first access.
	/// </summary>
	internal GridCoordinate[] gridCoords = null;
	/// <summary>
	/// Start holds the grid row and End holds the column inside that row, from 0 to the row number.
	/// The edge and face builders find neighbours by searching these pairs.
	/// </summary>
	internal Interval2[] gridPositions = null;
	/// <summary>
	/// Azimuth (X) and polar angle (Y) in degrees of each grid point before any sector rotation. Z
	/// is 1 for every filled point.
	/// </summary>
	internal Point3D[] sphericalVertices = null;
	/// <summary>
	/// Each edge is a pair of 1-based vertex indices, Low and High, into the vertex tables.
	/// </summary>
	internal IndexPair2[] edgePairs = null;
	/// <summary>
	/// Each face is three 1-based vertex indices, First, Second and Third, in the order
	/// BuildFaceTable finds them.
	/// </summary>
	internal Triplet[] faceTriples = null;
	/// <summary>
	/// Per-sector copy of sphericalVertices. Its angles are moved into the current sector and Z
	/// holds that point's radius. Every Rotate*Sector call rewrites it, and the output methods read
	/// it right after the call.
	/// </summary>
	internal Point3D[] rotatedVertices = null;
	/// <summary>
	/// One search record per sector index, allocated by FindMaxVertexAngle. Only the sectors it
	/// samples are filled.
	/// </summary>
	internal SearchCursor[] bestSearches = null;

	// =========================================================
	// constructor
	internal GeodesicMesh( GeodesicSettings settings ) {
		// Settings are copied field by field, and several land in fields with other names:
		// computeCounts comes from IsNormalized, isRotationFixed from IsSelected,
		// skipTriangleCenters from Triangulate, isSubdivided from IsPreview, hasCap from
		// IsEnabled, radius from Ratio and capAngle from Radius.
		frequency = settings.Frequency;
		buckyClass = settings.BuckyClass;
		geoShape = settings.GeoType;
		computeCounts = settings.IsNormalized;
		isRotationFixed = settings.IsSelected;
		skipTriangleCenters = settings.Triangulate;
		isSubdivided = settings.IsPreview;
		hasCap = settings.IsEnabled;
		radius = settings.Ratio;
		capAngle = settings.Radius;
		runningTotal = 0;
		frequencySquared = 0;
		totalVertexCount = 0;
		// Only a scale of exactly 1 leaves hasScale false. In that case, with no cap, rotated
		// points stay on the unit sphere with radius 1.
		if ( settings.Scale != 1 ) {
			hasScale = true;
			scaleFactor = settings.Scale;
		} else {
			hasScale = false;
		}
		// A cap overrides scaling: hasScale is cleared, so the rotate methods take the
		// ComputeRadiusFromAngle branch. A cap angle of 0 becomes 2 * radius (radius 5 gives 10),
		// which the brep methods then map to a cutoff and limit of 90.
		if ( hasCap ) {
			hasScale = false;
			if ( capAngle == 0 )
				capAngle = 2 * radius;
		}
	}
	// ------------------------------------------
	internal void ComputeFrequencyCounts() {
		// The sum runs 3, then + 3, + 4 and so on up to + (f + 1), which gives (f+1)(f+2)/2: 3, 6,
		// 10, 15 for f = 4. A frequency below 1 skips the loop, so runningTotal keeps its previous
		// value, 0 after construction.
		for ( outerIndex = 1; outerIndex <= frequency; outerIndex++ ) {
			if ( outerIndex == 1 )
				runningTotal = 3;
			else
				runningTotal = runningTotal + outerIndex + 1;
		}
		// For f = 4 the grid has 16 triangles and 15 + 16 - 1 = 30 edges.
		frequencySquared = frequency * frequency;
		totalVertexCount = runningTotal + frequencySquared - 1;
		// Class TWO repeats the sums on frequency / 2. For f = 4 that gives 6 points, 4 triangles
		// and 6 + 4 - 1 = 9 edges, and f = 5 gives the same because of integer division.
		if ( buckyClass == BuckyClassTYPE.TWO ) {
			for ( outerIndex = 1; outerIndex <= frequency / 2; outerIndex++ ) {
				if ( outerIndex == 1 )
					firstRingCount = 3;
				else
					firstRingCount = firstRingCount + outerIndex + 1;
			}
			secondRingCount = ( frequency / 2 ) * ( frequency / 2 );
			secondRingTotal = firstRingCount + secondRingCount - 1;
		}
		// Strip counts are taken over the same row count the class uses. For a strip frequency of
		// 6, stripCountA = 0 + 6 + 12 = 18, stripCountB = 1 + 3 + 0 = 4 and stripTotal = 18 + 4 -
		// 1 = 21.
		if ( skipTriangleCenters ) {
			long stripFrequency = buckyClass == BuckyClassTYPE.TWO ? frequency / 2 : frequency;
			stripCountA = 0;
			for ( outerIndex = 0; outerIndex <= stripFrequency; outerIndex = outerIndex + 3 )
				stripCountA = stripCountA + 2 * outerIndex;
			stripCountB = 1;
			for ( outerIndex = 3; outerIndex <= stripFrequency; outerIndex = outerIndex + 3 )
				stripCountB = stripCountB + stripFrequency - outerIndex;
			stripTotal = stripCountA + stripCountB - 1;
		}
		// This picks the counts the builders will use. Only ONE and TWO set these four fields, and
		// ApplyClassTopology later repeats the vertexCount and edgeCount part.
		if ( buckyClass == BuckyClassTYPE.ONE ) {
			vertexCount = runningTotal;
			edgeCount = totalVertexCount;
			// For class ONE the last grid row is the whole frequency, so halfFrequency equals
			// frequency here.
			halfFrequency = frequency;
			triangleCount = frequencySquared;
		} else if ( buckyClass == BuckyClassTYPE.TWO ) {
			vertexCount = firstRingCount;
			edgeCount = secondRingTotal;
			halfFrequency = frequency / 2;
			triangleCount = secondRingCount;
		}
	}
	// ------------------------------------------
	internal void BuildVertexTable() {
		// Each table gets vertexCount + 1 slots with a fresh object in every slot, so slot 0
		// exists but the grid never fills it.
		gridPositions = new Interval2[ vertexCount + 1 ];
		for ( int i = 0; i <= vertexCount; i++ )
			gridPositions[ i ] = new Interval2();
		sphericalVertices = new Point3D[ vertexCount + 1 ];
		for ( int i = 0; i <= vertexCount; i++ )
			sphericalVertices[ i ] = new Point3D();
		rotatedVertices = new Point3D[ vertexCount + 1 ];
		for ( int i = 0; i <= vertexCount; i++ )
			rotatedVertices[ i ] = new Point3D();
		gridCoords = new GridCoordinate[ vertexCount + 1 ];
		for ( int i = 0; i <= vertexCount; i++ )
			gridCoords[ i ] = new GridCoordinate();

		// Rows 0 to halfFrequency are stored in order, and row r holds r + 1 points. The fill
		// therefore stops at (h+1)(h+2)/2 entries, which is exactly vertexCount for either class.
		// For class ONE with f = 4, item 5 is row 2, column 1, which gives Alpha 1, Beta 1 and
		// Gamma 2.
		itemIndex = 1;
		for ( outerIndex = 0; outerIndex <= halfFrequency; outerIndex++ ) {
			for ( innerIndex = 0; innerIndex <= outerIndex; innerIndex++ ) {
				gridPositions[ itemIndex ].Start = outerIndex;
				gridPositions[ itemIndex ].End = innerIndex;
				gridCoords[ itemIndex ].Alpha = innerIndex;
				gridCoords[ itemIndex ].Beta = outerIndex - innerIndex;
				// Gamma uses the full frequency even in class TWO, where rows stop at frequency /
				// 2, so there it never drops below frequency - halfFrequency.
				gridCoords[ itemIndex ].Gamma = frequency - outerIndex;
				itemIndex = itemIndex + 1;
			}
		}
		if ( isRotationFixed == false ) {
			colorIndex = 0;
		}
		for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
			if ( isRotationFixed == false ) {
				colorIndex = colorIndex + 1;
				if ( colorIndex > 3 )
					colorIndex = 0;
			}
			// The three grid integers become a Cartesian point per shape. The octahedron uses them
			// directly as x, y and z; the icosahedron and tetrahedron apply fixed trigonometric
			// factors. Only these three shapes set the coordinates.
			if ( geoShape == GeoTYPE.OCTAHEDRON ) {
				coordX = gridCoords[ outerIndex ].Alpha;
				coordY = gridCoords[ outerIndex ].Beta;
				coordZ = gridCoords[ outerIndex ].Gamma;
			} else if ( geoShape == GeoTYPE.ICOSAHEDRON ) {
				coordX = gridCoords[ outerIndex ].Alpha * Math.Sin( 72 * valleBex.DEGREES_TO_RADIANS );
				coordY = gridCoords[ outerIndex ].Beta + gridCoords[ outerIndex ].Alpha * Math.Cos( 72 * valleBex.DEGREES_TO_RADIANS );
				coordZ = frequency / 2.0 + gridCoords[ outerIndex ].Gamma / ( 2 * Math.Cos( 36 * valleBex.DEGREES_TO_RADIANS ) );
			} else if ( geoShape == GeoTYPE.TETRAHEDRON ) {
				coordX = gridCoords[ outerIndex ].Alpha * Math.Pow( 3, 0.5 );
				coordY = 2 * gridCoords[ outerIndex ].Beta - gridCoords[ outerIndex ].Alpha;
				coordZ = ( 3 * gridCoords[ outerIndex ].Gamma - gridCoords[ outerIndex ].Alpha - gridCoords[ outerIndex ].Beta ) / Math.Pow( 2, 0.5 );
			}
			// Azimuth is atan(x / y) in degrees, folded into 0 to 180 by adding 180 to negative
			// results. When y = 0 the azimuth is 90, or 0 at the origin. The octahedron point
			// above (x = 1, y = 1) gets 45.
			if ( coordY == 0 && coordX == 0 )
				sphericalVertices[ outerIndex ].X = 0;
			else if ( coordY == 0 )
				sphericalVertices[ outerIndex ].X = 90;
			else
				sphericalVertices[ outerIndex ].X = Math.Atan( coordX / coordY ) * valleBex.RADIANS_TO_DEGREES;
			if ( sphericalVertices[ outerIndex ].X < 0 )
				sphericalVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 180;
			// The polar angle is measured from the z axis as atan(horizontal distance / z), with
			// an extra factor for each shape in class TWO. z = 0 gives 90, and negative results
			// are raised by 180. The same point gets atan(sqrt(2) / 2) = 35.26 degrees.
			if ( coordZ == 0 )
			sphericalVertices[ outerIndex ].Y = 90;
			else if ( buckyClass == BuckyClassTYPE.ONE )
				sphericalVertices[ outerIndex ].Y = Math.Atan( Math.Pow( Math.Pow( coordX, 2 ) + Math.Pow( coordY, 2 ), 0.5 ) / coordZ ) * valleBex.RADIANS_TO_DEGREES;
			else if ( geoShape == GeoTYPE.OCTAHEDRON && buckyClass == BuckyClassTYPE.TWO )
				sphericalVertices[ outerIndex ].Y = Math.Atan( Math.Pow( 2 * ( Math.Pow( coordX, 2 ) + Math.Pow( coordY, 2 ) ), 0.5 ) / coordZ ) * valleBex.RADIANS_TO_DEGREES;
			else if ( geoShape == GeoTYPE.ICOSAHEDRON && buckyClass == BuckyClassTYPE.TWO )
				sphericalVertices[ outerIndex ].Y = Math.Atan( Math.Pow( Math.Pow( coordX, 2 ) + Math.Pow( coordY, 2 ), 0.5 ) / ( Math.Cos( 36 * valleBex.DEGREES_TO_RADIANS ) * coordZ ) )
				                 * valleBex.RADIANS_TO_DEGREES;
			else if ( geoShape == GeoTYPE.TETRAHEDRON && buckyClass == BuckyClassTYPE.TWO )
				sphericalVertices[ outerIndex ].Y = Math.Atan( 2 * Math.Pow( Math.Pow( coordX, 2 ) + Math.Pow( coordY, 2 ), 0.5 ) / coordZ ) * valleBex.RADIANS_TO_DEGREES;
			if ( sphericalVertices[ outerIndex ].Y < 0 )
				sphericalVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y + 180;
			// Every point sits at radius 1 here. Radii only change in the rotate methods.
			sphericalVertices[ outerIndex ].Z = 1;
		}
	}
	// ------------------------------------------
	internal void BuildEdgeTable() {
		// Edges are numbered from 1 in the order found.
		itemIndex = 1;
		if ( isRotationFixed == false ) {
			colorIndex = 0;
		}
		// The table is sized from totalVertexCount in both classes. Slots past the last edge found
		// keep fresh blank pairs.
		edgePairs = new IndexPair2[ totalVertexCount + 1 ];
		for ( int i = 0; i <= totalVertexCount; i++ )
			edgePairs[ i ] = new IndexPair2();
		// The loop visits every point except the last one, (h, h), which has no neighbour to the
		// right or below. Each point gets edges to its right neighbour (same row, column + 1),
		// lower-left (row + 1, same column) and lower-right (row + 1, column + 1) where those
		// exist. Each is found by a forward linear search, which works because rows are stored in
		// order, so a neighbour always comes after the point.
		for ( outerIndex = 1; outerIndex < vertexCount; outerIndex++ ) {
			if ( isRotationFixed == false ) {
				colorIndex = colorIndex + 1;
				if ( colorIndex > 3 )
					colorIndex = 0;
			}
			// The apex (0, 0) has only the two neighbours below.
			if ( gridPositions[ outerIndex ].Start == 0 && gridPositions[ outerIndex ].End == 0 ) {
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].Start == halfFrequency && gridPositions[ outerIndex ].End == 0 ) {
				// The bottom-left corner (h, 0) is tested before the End == 0 case, which would
				// otherwise search for a row h + 1 that the grid does not have. This corner only
				// has a right neighbour.
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].Start == gridPositions[ outerIndex ].End ) {
				// Right-edge points, where column equals row, have no right neighbour, only the
				// two points below.
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].Start == halfFrequency ) {
				// Bottom-row points have only a right neighbour.
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].End == 0 ) {
				// Left-edge points get all three edges. For h = 4 the branches add 30 edges in
				// all, which equals totalVertexCount.
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			} else {
				// Interior points also get all three edges.
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
				edgePairs[ itemIndex ].Low = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				edgePairs[ itemIndex ].High = innerIndex;
				itemIndex = itemIndex + 1;
			}
		}
	}
	// ------------------------------------------
	internal void BuildFaceTable() {
		itemIndex = 1;
		if ( isRotationFixed == false ) {
			colorIndex = 0;
		}
		// The face table is sized from triangleCount, and faces are numbered from 1.
		faceTriples = new Triplet[ triangleCount + 1 ];
		for ( int i = 0; i <= triangleCount; i++ )
			faceTriples[ i ] = new Triplet();
		// The loop stops before the last row, whose h + 1 points have nothing below them. Each
		// point adds its upward triangle (point, lower-left, lower-right), and a point with a
		// right neighbour also adds the downward triangle (point, lower-right, right). Rows 0 to
		// h-1 give h(h+1)/2 upward and h(h-1)/2 downward triangles, h² in all, which is 16 for h =
		// 4 and matches triangleCount.
		for ( outerIndex = 1; outerIndex <= vertexCount - ( halfFrequency + 1 ); outerIndex++ ) {
			if ( isRotationFixed == false ) {
				colorIndex = colorIndex + 1;
				if ( colorIndex > 3 )
					colorIndex = 0;
			}
			// The apex has no right neighbour and gets only its upward triangle. It is tested
			// before End == 0, which would otherwise search for a point (0, 1) that does not
			// exist.
			if ( gridPositions[ outerIndex ].Start == 0 && gridPositions[ outerIndex ].End == 0 ) {
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				// The third corner is searched relative to the second: same row, next column.
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].End == 0 ) {
				// Left-edge points get both triangles.
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
			itemIndex = itemIndex + 1;
				// The downward triangle starts from the lower-right point, and its third corner is
				// one row up from it, which is the current point's right neighbour.
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start - 1 && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
				itemIndex = itemIndex + 1;
			} else if ( gridPositions[ outerIndex ].Start == gridPositions[ outerIndex ].End ) {
				// Right-edge points have no right neighbour, so they get only the upward triangle.
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
			itemIndex = itemIndex + 1;
			} else {
				// Interior points get both triangles.
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
			itemIndex = itemIndex + 1;
				faceTriples[ itemIndex ].First = outerIndex;
				for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
					if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 )
						break;
				}
				faceTriples[ itemIndex ].Second = innerIndex;
				for ( auxIndex = outerIndex; auxIndex <= vertexCount; auxIndex++ ) {
					if ( gridPositions[ auxIndex ].Start == gridPositions[ innerIndex ].Start - 1 && gridPositions[ auxIndex ].End == gridPositions[ innerIndex ].End )
						break;
				}
				faceTriples[ itemIndex ].Third = auxIndex;
				itemIndex = itemIndex + 1;
			}
		}
	}
	//------------------------------
	internal double ToAbsoluteValue( double value ) {
		// Only values strictly between -1e-13 and 0 are flipped, so rounding noise just below zero
		// becomes positive and takes the non-negative branch in callers such as AdjustAzimuth.
		// Larger negatives pass through unchanged: -1e-15 becomes 1e-15, while -0.5 stays -0.5.
		if ( value < 0 && value > -0.0000000000001 ) {
			value = Math.Abs( value );
		}
		return value;
	}
	// ------------------------------------------
	internal long CountSubdivisions( BuckyClassTYPE bucky, GeoTYPE shape ) {
		// Returns a fixed last sector index for each class and shape, and 0 for any other
		// combination. Callers loop from 0 up to and including it, so 19 means 20 rotate calls.
		// Every index up to the returned value falls into one of the matching rotate method's
		// branches.
		long count = 0;
		if ( bucky == BuckyClassTYPE.ONE ) {
			if ( shape == GeoTYPE.ICOSAHEDRON )
				count = 19;
			else if ( shape == GeoTYPE.OCTAHEDRON )
				count = 7;
			else if ( shape == GeoTYPE.TETRAHEDRON )
				count = 3;
		} else if ( bucky == BuckyClassTYPE.TWO ) {
			if ( shape == GeoTYPE.ICOSAHEDRON )
				count = 59;
			else if ( shape == GeoTYPE.OCTAHEDRON )
				count = 39;
			else if ( shape == GeoTYPE.TETRAHEDRON )
				count = 11;
		}
		return count;
	}
	// ------------------------------------------
	internal void RotateIcosahedronSector( long sector ) {
		// converting class 1 geodome icosahedron
		if ( buckyClass == BuckyClassTYPE.ONE ) {
			// rotate about center 0-4
			if ( sector >= 0 && sector <= 4 ) {
				// Rotation about the polar axis: the azimuth gains 72 per sector (sector 3 adds
				// 216) and the polar angle is kept.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					// When skipTriangleCenters is set, points whose Start + End is a multiple of 3
					// are not rewritten and keep what an earlier call left in rotatedVertices.
					// Otherwise every point is rewritten. Point (1, 0) is written; (2, 1) is not.
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 72 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						// Radius per point: 1 on the plain sphere, ComputeProjectedRadius after
						// AdjustAzimuth when scaling, and ComputeRadiusFromAngle when capped. The
						// constructor makes the last two exclusive. AdjustAzimuth runs first so
						// the radius is taken at the adjusted polar angle.
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate about center [0-4] + 5
			} else if ( sector >= 5 && sector <= 9 ) {
				// Sectors 5 to 9 re-aim each point at an axis with azimuth 36 and polar angle 180
				// - atan(2) = 116.57 degrees. The new polar angle is the arc from that axis, and
				// the new azimuth is ComputeArcOffset plus 36 plus 72 per step.
				auxIndex = sector - 5;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						// The new polar angle is computed first because ComputeArcOffset divides
						// by its sine.
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 36, sphericalVertices[ outerIndex ].X, 180 - Math.Atan( 2 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ outerIndex ].Y );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 36, sphericalVertices[ outerIndex ].X, sphericalVertices[ outerIndex ].Y, rotatedVertices[ outerIndex ].Y ) + 36 + 72 * auxIndex;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate about center [0-4] + 10
			} else if ( sector >= 10 && sector <= 14 ) {
				// Sectors 10 to 14 use the same axis but mirror the arc to 180 minus it and add a
				// further 36 to the azimuth.
				auxIndex = sector - 10;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].Y = 180 - ComputeSphericalArcLength( 36, sphericalVertices[ outerIndex ].X, 180 - Math.Atan( 2 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ outerIndex ].Y );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 36, sphericalVertices[ outerIndex ].X, sphericalVertices[ outerIndex ].Y, rotatedVertices[ outerIndex ].Y ) + 36 + 72 * auxIndex + 36;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			} else {
				// Every remaining class ONE sector lands here, 15 to 19 with the CountSubdivisions
				// value. The patch is mirrored through polar 90 and turned by 36 plus 72 per step,
				// so sector 17 adds 180.
				auxIndex = sector - 15;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 72 * auxIndex + 36;
						rotatedVertices[ outerIndex ].Y = 180 - sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		// converting class 2 geodome icosahedron
		} else if ( buckyClass == BuckyClassTYPE.TWO ) {
			// rotate about center 0-4 
			if ( sector >= 0 && sector <= 4 ) {
				// Class TWO sectors 0 to 4 turn the patch about the polar axis as class ONE does.
				// A class TWO sector above 59 matches no branch and leaves rotatedVertices as the
				// previous call set them.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 72 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate vertically 5-29
			} else if ( sector >= 5 && sector <= 29 ) {
				// Sectors 5 to 29 form five rings of five. The ring sets the axis azimuth to 36 +
				// 72 * ring, and auxIndex is the step inside the ring. Sector 17 gives ring 2 and
				// step 2, an axis at azimuth 180 and a final azimuth of the offset plus 180.
				double ring = 0;
				if ( sector >= 5 && sector <= 9 ) {
					auxIndex = sector - 5;
					ring = 0;
				}
				else if ( sector >= 10 && sector <= 14 ) {
					auxIndex = sector - 10;
					ring = 1;
				}
				else if ( sector >= 15 && sector <= 19 ) {
					auxIndex = sector - 15;
					ring = 2;
				}
				else if ( sector >= 20 && sector <= 24 ) {
					auxIndex = sector - 20;
					ring = 3;
				}
				else if ( sector >= 25 && sector <= 29 ) {
					auxIndex = sector - 25;
					ring = 4;
				}
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						// The point is first turned by 72 per step, then measured against the
						// ring's axis, which is tilted atan(2) = 63.43 degrees from the pole.
						double azimuth = sphericalVertices[ outerIndex ].X + 72 * auxIndex;
						double polar = sphericalVertices[ outerIndex ].Y;
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 36 + 72 * ring, azimuth, Math.Atan( 2 ) * valleBex.RADIANS_TO_DEGREES, polar );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 36 + 72 * ring, azimuth, polar, rotatedVertices[ outerIndex ].Y ) + 36 + 72 * auxIndex;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate horizontally 30-34
			} else if ( sector >= 30 && sector <= 34 ) {
				// Sectors 30 to 34 mirror the patch through polar 90 and turn it by 36 plus 72 per
				// step.
				auxIndex = sector - 30;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = 36 + sphericalVertices[ outerIndex ].X + 72 * auxIndex;
						rotatedVertices[ outerIndex ].Y = 180 - sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate sideways 35 - 59
			} else if ( sector >= 35 && sector <= 59 ) {
				// Sectors 35 to 59 reuse the ring scheme of 5 to 29, with the arc mirrored and the
				// azimuth raised by a further 36. Sector 47 gives ring 2 and step 2, and adds 36 +
				// 36 + 144 = 216 to the offset.
				double ring = 0;
				if ( sector >= 35 && sector <= 39 ) {
					auxIndex = sector - 35;
					ring = 0;
				}
				else if ( sector >= 40 && sector <= 44 ) {
					auxIndex = sector - 40;
					ring = 1;
				}
				else if ( sector >= 45 && sector <= 49 ) {
					auxIndex = sector - 45;
					ring = 2;
				}
				else if ( sector >= 50 && sector <= 54 ) {
					auxIndex = sector - 50;
					ring = 3;
				}
				else if ( sector >= 55 && sector <= 59 ) {
					auxIndex = sector - 55;
					ring = 4;
				}
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						double azimuth = sphericalVertices[ outerIndex ].X + 72 * auxIndex;
						double polar = sphericalVertices[ outerIndex ].Y;
						rotatedVertices[ outerIndex ].Y = 180 - ComputeSphericalArcLength( 36 + 72 * ring, azimuth, Math.Atan( 2 ) * valleBex.RADIANS_TO_DEGREES, polar );
						rotatedVertices[ outerIndex ].X = 36 + ( ComputeArcOffset( 36 + 72 * ring, azimuth, polar, rotatedVertices[ outerIndex ].Y ) + 36 ) + 72 * auxIndex;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		}
	}
	// ------------------------------------------
	internal void RotateOctahedronSector( long sector ) {
		// converting class 1
		if ( buckyClass == BuckyClassTYPE.ONE ) {
			// rotate about center 0-3
			if ( sector >= 0 && sector <= 3 ) {
				// Class ONE sectors 0 to 3 turn the patch by 90 degrees per step about the polar
				// axis.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 90 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate about sideways 4-7
			} else if ( sector >= 4 && sector <= 7 ) {
				// Sectors 4 to 7 mirror the patch through polar 90 and turn it by 90 per step. A
				// class ONE sector above 7 leaves rotatedVertices unchanged.
				auxIndex = sector - 4;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 90 * auxIndex;
						rotatedVertices[ outerIndex ].Y = 180 - sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		// converting class 2
		} else if ( buckyClass == BuckyClassTYPE.TWO ) {
			// rotate about center
			if ( sector >= 0 && sector <= 3 ) {
				// Class TWO sectors 0 to 3 turn about the polar axis by 90 per step.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 90 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate vertical 4-19
			} else if ( sector >= 4 && sector <= 19 ) {
				// Sectors 4 to 19 form four rings of four, each with an axis on the equator (tilt
				// 90) at azimuth 45 + 90 * ring. Sector 14 gives ring 2 and step 2, an axis
				// azimuth of 225 and a final azimuth of the offset plus 225.
				double ring = 0;
				if ( sector >= 4 && sector <= 7 ) {
					auxIndex = sector - 4;
					ring = 0;
				}
				else if ( sector >= 8 && sector <= 11 ) {
					auxIndex = sector - 8;
					ring = 1;
				}
				else if ( sector >= 12 && sector <= 15 ) {
					auxIndex = sector - 12;
					ring = 2;
				}
				else if ( sector >= 16 && sector <= 19 ) {
					auxIndex = sector - 16;
					ring = 3;
				}
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						double azimuth = sphericalVertices[ outerIndex ].X + 90 * auxIndex;
						double polar = sphericalVertices[ outerIndex ].Y;
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 45 + 90 * ring, azimuth, 90, polar );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 45 + 90 * ring, azimuth, polar, rotatedVertices[ outerIndex ].Y ) + 45 + 90 * auxIndex;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate horizontal 20-23
			} else if ( sector >= 20 && sector <= 23 ) {
				// Sectors 20 to 23 mirror the patch through polar 90 and turn it by 90 per step.
				auxIndex = sector - 20;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 90 * auxIndex;
						rotatedVertices[ outerIndex ].Y = 180 - sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// 24-39
			} else if ( sector >= 24 && sector <= 39 ) {
				// Sectors 24 to 39 repeat the ring scheme of 4 to 19 with the arc mirrored; the
				// azimuth shift is the same as in that range.
				double ring = 0;
				if ( sector >= 24 && sector <= 27 ) {
					auxIndex = sector - 24;
					ring = 0;
				}
				else if ( sector >= 28 && sector <= 31 ) {
					auxIndex = sector - 28;
					ring = 1;
				}
				else if ( sector >= 32 && sector <= 35 ) {
					auxIndex = sector - 32;
					ring = 2;
				}
				else if ( sector >= 36 && sector <= 39 ) {
					auxIndex = sector - 36;
					ring = 3;
				}
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						double azimuth = sphericalVertices[ outerIndex ].X + 90 * auxIndex;
						double polar = sphericalVertices[ outerIndex ].Y;
						rotatedVertices[ outerIndex ].Y = 180 - ComputeSphericalArcLength( 45 + 90 * ring, azimuth, 90, polar );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 45 + 90 * ring, azimuth, polar, rotatedVertices[ outerIndex ].Y ) + 45 + 90 * auxIndex;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		}
	}
	// ------------------------------------------
	internal void RotateTetrahedronSector( long sector ) {
		// The row threshold is worked out again on every call, for every sector, from
		// sphericalVertices alone. Computing it overwrites itemIndex and outerIndex, which the
		// loops below reset.
		long polarRing = FindPolarRingIndex();
		// converting class 1
		if ( buckyClass == BuckyClassTYPE.ONE ) {
			// rotate about center
			if ( sector >= 0 && sector <= 2 ) {
				// Class ONE sectors 0 to 2 turn the patch by 120 per step.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 120 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate vertical 3
			} else if ( sector == 3 ) {
				// Sector 3 re-aims the patch at an axis with azimuth 240 and polar angle
				// acos(-1/3) = 109.47 degrees. ComputeArcOffset only returns values from -90 to
				// 90, so rows at or past polarRing have their azimuth reflected to 180 minus it. A
				// negative result is then moved into 0 to 360 by adding 360.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 240, sphericalVertices[ outerIndex ].X, Math.Acos( -0.3333333333333333 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ outerIndex ].Y );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 240, sphericalVertices[ outerIndex ].X, sphericalVertices[ outerIndex ].Y, rotatedVertices[ outerIndex ].Y );
						if ( gridPositions[ outerIndex ].Start >= polarRing )
							rotatedVertices[ outerIndex ].X = 180 - rotatedVertices[ outerIndex ].X;
						if ( rotatedVertices[ outerIndex ].X < 0 )
							rotatedVertices[ outerIndex ].X = rotatedVertices[ outerIndex ].X + 360;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		// converting class 2
		} else if ( buckyClass == BuckyClassTYPE.TWO ) {
			// rotate about center
			if ( sector >= 0 && sector <= 2 ) {
				// Class TWO sectors 0 to 2 turn the patch by 120 per step.
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 120 * sector;
						rotatedVertices[ outerIndex ].Y = sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate vertical 3-5
			} else if ( sector >= 3 && sector <= 5 ) {
				// Sectors 3 to 5 use an axis at azimuth 60 and polar angle 109.47 degrees, then
				// add 60 + 120 * (sector - 3) to the azimuth, so sector 4 adds 180.
				double ring = sector - 3;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 60, sphericalVertices[ outerIndex ].X, Math.Acos( -0.3333333333333333 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ outerIndex ].Y );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 60, sphericalVertices[ outerIndex ].X, sphericalVertices[ outerIndex ].Y, rotatedVertices[ outerIndex ].Y ) + 60 + 120 * ring;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate sideways 6-8
			} else if ( sector >= 6 && sector <= 8 ) {
				// Sectors 6 to 8 use the same axis and add 120 * (sector - 6) to the azimuth.
				double ring = sector - 6;
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						rotatedVertices[ outerIndex ].Y = ComputeSphericalArcLength( 60, sphericalVertices[ outerIndex ].X, Math.Acos( -0.3333333333333333 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ outerIndex ].Y );
						rotatedVertices[ outerIndex ].X = ComputeArcOffset( 60, sphericalVertices[ outerIndex ].X, sphericalVertices[ outerIndex ].Y, rotatedVertices[ outerIndex ].Y ) + 120 * ring;
						// The mirror comes after the azimuth step, which needs the unmirrored
						// polar angle.
						rotatedVertices[ outerIndex ].Y = 180 - rotatedVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			// rotate sideways 9-11
			} else if ( sector >= 9 && sector <= 11 ) {
				for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
					if ( ( skipTriangleCenters == false || ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 != 0 ) || skipTriangleCenters == false ) {
						// The azimuth grows by 120 * sector + 60, which is 1140, 1260 and 1380 for
						// sectors 9 to 11. Modulo 360 these are 60, 180 and 300. The patch is also
						// mirrored through polar 90.
						rotatedVertices[ outerIndex ].X = sphericalVertices[ outerIndex ].X + 120 * sector + 60;
						rotatedVertices[ outerIndex ].Y = 180 - sphericalVertices[ outerIndex ].Y;
						if ( ( hasScale == false ) && hasCap == false )
							rotatedVertices[ outerIndex ].Z = 1;
						else if ( hasScale ) {
							rotatedVertices[ outerIndex ].Y = AdjustAzimuth( scaleFactor, rotatedVertices[ outerIndex ].Y );
							rotatedVertices[ outerIndex ].Z = ComputeProjectedRadius( scaleFactor, rotatedVertices[ outerIndex ].Y );
						} else
							rotatedVertices[ outerIndex ].Z = ComputeRadiusFromAngle( rotatedVertices[ outerIndex ].Y, radius );
					}
				}
			}
		}
	}
	// ------------------------------------------
	internal double AdjustAzimuth( double scale, double angle ) {
		double result;
		// 90 and 270 are returned unchanged because their tangent has no finite value.
		if ( angle == 90 ) {
			result = 90;
		} else if ( angle == 270 ) {
			result = 270;
		} else {
			// The tangent is divided by the square root of scale. Because atan returns -90 to 90,
			// the result is then moved to the half-turn nearest the input. A non-negative r
			// becomes r or 180 + r, and a negative r becomes 180 + r or 360 + r, whichever is
			// closer to angle, with ties taking the lower. With scale 4, 30 maps to 16.10 and 120
			// maps to 139.11.
			result = ToAbsoluteValue( Math.Atan( Math.Tan( angle * valleBex.DEGREES_TO_RADIANS ) / Math.Pow( scale, 0.5 ) ) * valleBex.RADIANS_TO_DEGREES );
			if ( result >= 0 ) {
				double lower = result;
				double upper = 180 + result;
				if ( Math.Abs( lower - angle ) <= Math.Abs( upper - angle ) )
					result = lower;
				else
					result = upper;
			} else {
				double lower = 180 + result;
				double upper = 360 + result;
				if ( Math.Abs( lower - angle ) <= Math.Abs( upper - angle ) )
					result = lower;
				else
					result = upper;
			}
		}
		return result;
	}
	// -------------------------------------------
	internal double ComputeProjectedRadius( double scale, double angle ) {
		// Polar form of an ellipse whose radius is scale at angle 0 and 1 at angle 90: sqrt(s² /
		// (s² sin² θ + cos² θ)). With scale 4, angle 0 gives 4, angle 90 gives 1, and angle 60
		// gives sqrt(16 / 12.25) = 1.143.
		double result = Math.Pow( Math.Pow( scale, 2 ) / ( Math.Pow( scale, 2 ) * Math.Pow( Math.Sin( angle * valleBex.DEGREES_TO_RADIANS ), 2 ) + Math.Pow( Math.Cos( angle * valleBex.DEGREES_TO_RADIANS ), 2 ) ),
			0.5 );
		return result;
	}
	// -------------------------------------------
	internal double ComputeEdgeArcAngle( long edge ) {
		double chord, angle;
		double lowAzimuth, lowPolar, highAzimuth, highPolar;
		lowAzimuth = sphericalVertices[ edgePairs[ edge ].Low ].X;
		lowPolar = sphericalVertices[ edgePairs[ edge ].Low ].Y;
		highAzimuth = sphericalVertices[ edgePairs[ edge ].High ].X;
		highPolar = sphericalVertices[ edgePairs[ edge ].High ].Y;
		// The chord is measured between the endpoints' angles on the unit sphere, so the Z radii
		// only enter the law-of-cosines step.
		chord = ComputeChordDistance( lowAzimuth, lowPolar, highAzimuth, highPolar );
		// The law of cosines in the triangle of chord, Low radius and High radius gives the angle
		// at the Low end between the chord and the Low radius. With both Z at 1, as
		// BuildVertexTable leaves them, this reduces to acos(chord / 2), so a chord of sqrt(2)
		// gives 45.
		angle = Math.Acos( ( chord * chord + sphericalVertices[ edgePairs[ edge ].Low ].Z * sphericalVertices[ edgePairs[ edge ].Low ].Z - sphericalVertices[ edgePairs[ edge ].High ].Z * sphericalVertices[ edgePairs[ edge ].High ].Z ) / ( 2 * chord * sphericalVertices[ edgePairs[ edge ].Low ].Z ) )
		          * valleBex.RADIANS_TO_DEGREES;
		return angle;
	}
	// ------------------------------------------
	internal double ComputeSineRuleAngle( long edge, double angle ) {
		double result;
		// Given the Low-end angle from ComputeEdgeArcAngle, the sine rule gives the angle at the
		// High end. Equal radii return the input for inputs up to 90, since asin only returns -90
		// to 90.
		result = Math.Asin( sphericalVertices[ edgePairs[ edge ].Low ].Z * Math.Sin( angle * valleBex.DEGREES_TO_RADIANS ) / sphericalVertices[ edgePairs[ edge ].High ].Z ) * valleBex.RADIANS_TO_DEGREES;
		return result;
	}
	// ------------------------------------------
	internal double ComputeFaceCornerAngle( long face ) {
		double angle;
		double firstAzimuth, firstPolar, secondAzimuth, secondPolar, thirdAzimuth, thirdPolar, firstToThird, firstToSecond, secondToThird;
		firstAzimuth = sphericalVertices[ faceTriples[ face ].First ].X;
		firstPolar = sphericalVertices[ faceTriples[ face ].First ].Y;
		secondAzimuth = sphericalVertices[ faceTriples[ face ].Second ].X;
		secondPolar = sphericalVertices[ faceTriples[ face ].Second ].Y;
		thirdAzimuth = sphericalVertices[ faceTriples[ face ].Third ].X;
		thirdPolar = sphericalVertices[ faceTriples[ face ].Third ].Y;
		// Three unit-sphere chords between the face corners. The law of cosines on them gives the
		// angle at the First corner, which is opposite the Second-Third side; three equal chords
		// give 60.
		firstToThird = ComputeChordDistance( firstAzimuth, firstPolar, thirdAzimuth, thirdPolar );
		firstToSecond = ComputeChordDistance( firstAzimuth, firstPolar, secondAzimuth, secondPolar );
		secondToThird = ComputeChordDistance( secondAzimuth, secondPolar, thirdAzimuth, thirdPolar );
		angle = Math.Acos( ( firstToThird * firstToThird + firstToSecond * firstToSecond - secondToThird * secondToThird ) / ( 2 * firstToThird * firstToSecond ) ) * valleBex.RADIANS_TO_DEGREES;
		return angle;
	}
	// ------------------------------------------
	internal double ComputeFaceSideAngle( long face, double angle ) {
		double result;
		double firstAzimuth, firstPolar, secondAzimuth, secondPolar, thirdAzimuth, thirdPolar, firstToThird, secondToThird;
		firstAzimuth = sphericalVertices[ faceTriples[ face ].First ].X;
		firstPolar = sphericalVertices[ faceTriples[ face ].First ].Y;
		secondAzimuth = sphericalVertices[ faceTriples[ face ].Second ].X;
		secondPolar = sphericalVertices[ faceTriples[ face ].Second ].Y;
		thirdAzimuth = sphericalVertices[ faceTriples[ face ].Third ].X;
		thirdPolar = sphericalVertices[ faceTriples[ face ].Third ].Y;
		firstToThird = ComputeChordDistance( firstAzimuth, firstPolar, thirdAzimuth, thirdPolar );
		secondToThird = ComputeChordDistance( secondAzimuth, secondPolar, thirdAzimuth, thirdPolar );
		// The sine rule, with the First-corner angle opposite the Second-Third chord, gives the
		// angle at the Second corner, opposite First-Third. asin caps the answer at 90, so an
		// obtuse corner comes back as its supplement.
		result = Math.Asin( firstToThird * Math.Sin( angle * valleBex.DEGREES_TO_RADIANS ) / secondToThird ) * valleBex.RADIANS_TO_DEGREES;
		return result;
	}
	// ------------------------------------------
	internal double ComputeThirdAngle( double first, double second ) {
		// Angle sum of a plane triangle: 60 and 70 leave 50.
		double result = 180 - first - second;
		return result;
	}
	// ------------------------------------------
	internal double ComputeChordDistance( double azimuthA, double polarA, double azimuthB, double polarB ) {
		// Straight-line distance between two unit-sphere points given as azimuth and polar angle
		// in degrees. It is sqrt(2 - 2 cos c), where cos c comes from the spherical law of cosines
		// with polar angles measured from the pole. Polar 0 and 90 give sqrt(2) = 1.414; polar 0
		// and 180 give 2.
		double distance = Math.Pow( 2 - 2 * ( Math.Cos( polarA * valleBex.DEGREES_TO_RADIANS ) * Math.Cos( polarB * valleBex.DEGREES_TO_RADIANS ) + Math.Cos( ( azimuthA - azimuthB ) * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( polarA * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( polarB * valleBex.DEGREES_TO_RADIANS ) ), 0.5 );
		return distance;
	}
	// ------------------------------------------
	internal double ComputeArcOffset( double pivot, double azimuth, double polar, double newPolar ) {
		double result;
		double sine;
		// Spherical sine rule for the point's azimuth around a new axis: sin(polar) * sin(pivot -
		// azimuth) / sin(newPolar), where newPolar is the arc from that axis. The caller computes
		// newPolar first.
		sine = Math.Sin( polar * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( ( pivot - azimuth ) * valleBex.DEGREES_TO_RADIANS ) / Math.Sin( newPolar * valleBex.DEGREES_TO_RADIANS );
		// Rounding can push the quotient just past ±1, where Math.Asin would return NaN; the clamp
		// holds it at ±90 degrees instead. A zero newPolar with a non-zero numerator gives an
		// infinite quotient that the clamp also turns into ±90.
		if ( sine > 1 )
			sine = 1;
		else if ( sine < -1 )
			sine = -1;
		result = Math.Asin( sine ) * valleBex.RADIANS_TO_DEGREES;
		return result;
	}
	// ------------------------------------------
	internal double ComputeSphericalArcLength( double pivot, double azimuth, double tilt, double polar ) {
		double result;
		double cosine;
		// Spherical law of cosines giving the arc in degrees between the point (azimuth, polar)
		// and an axis at (pivot, tilt). A point at the pole (polar 0) gets tilt itself, and a
		// point on the axis gets 0.
		cosine = Math.Cos( polar * valleBex.DEGREES_TO_RADIANS ) * Math.Cos( tilt * valleBex.DEGREES_TO_RADIANS ) + Math.Sin( polar * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( tilt * valleBex.DEGREES_TO_RADIANS ) * Math.Cos( ( pivot - azimuth ) * valleBex.DEGREES_TO_RADIANS );
		// The clamp stops rounding beyond ±1 from turning Math.Acos into NaN, so the result stays
		// within 0 to 180.
		if ( cosine > 1 )
			cosine = 1;
		else if ( cosine < -1 )
			cosine = -1;
		result = Math.Acos( cosine ) * valleBex.RADIANS_TO_DEGREES;
		return result;
	}
	// -------------------------------------------
	internal long FindPolarRingIndex() {
		double previous, difference, current, polar, azimuth, offset;
		// This reads sphericalVertices[1], so BuildVertexTable must have run. Vertex 1 is re-aimed
		// at the axis that class ONE sector 3 uses (azimuth 240, polar 109.47), and the value
		// measured is cos(azimuth) * sin(polar), with only values a hair below zero flipped.
		polar = ComputeSphericalArcLength( 240, sphericalVertices[ 1 ].X, Math.Acos( -0.3333333333333333 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ 1 ].Y );
		azimuth = ComputeArcOffset( 240, sphericalVertices[ 1 ].X, sphericalVertices[ 1 ].Y, polar );
		offset = ToAbsoluteValue( Math.Cos( azimuth * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( polar * valleBex.DEGREES_TO_RADIANS ) );
		previous = offset;
		itemIndex = 1;
		// The loop walks the first point of each later row: itemIndex grows by outerIndex - 1 and
		// visits 2, 4, 7, 11, the starts of rows 1, 2, 3 and 4. Rows up to halfFrequency - 1 are
		// checked this way.
		for ( outerIndex = 2; outerIndex <= halfFrequency; outerIndex++ ) {
			itemIndex = itemIndex + outerIndex - 1;
			polar = ComputeSphericalArcLength( 240, sphericalVertices[ itemIndex ].X, Math.Acos( -0.3333333333333333 ) * valleBex.RADIANS_TO_DEGREES, sphericalVertices[ itemIndex ].Y );
			azimuth = ComputeArcOffset( 240, sphericalVertices[ itemIndex ].X, sphericalVertices[ itemIndex ].Y, polar );
			offset = ToAbsoluteValue( Math.Cos( azimuth * valleBex.DEGREES_TO_RADIANS ) * Math.Sin( polar * valleBex.DEGREES_TO_RADIANS ) );
			current = offset;
			difference = current - previous;
			// The first row whose value rises above the previous row's value is returned, as its
			// Start.
			if ( difference > 0 )
				return gridPositions[ itemIndex ].Start;
			previous = current;
		}
		// When no value rises, the returned row depends only on halfFrequency.
		if ( halfFrequency == 4 )
			return 3;
		else if ( halfFrequency == 1 )
			return 1;
		else
			return 2;
	}
	// ------------------------------------------
	internal void ApplyClassTopology() {
		// Resets vertexCount and edgeCount from counts ComputeFrequencyCounts already stored,
		// without recomputing them and without touching halfFrequency or triangleCount.
		if ( buckyClass == BuckyClassTYPE.ONE ) {
			vertexCount = runningTotal;
			edgeCount = totalVertexCount;
		} else if ( buckyClass == BuckyClassTYPE.TWO ) {
			vertexCount = firstRingCount;
			edgeCount = secondRingTotal;
		}
	}
	// ------------------------------------------
	internal void BuildFilteredEdges() {
		itemIndex = 1;
		if ( isRotationFixed == false ) {
			colorIndex = 0;
		}
		// The table size and neighbour searches are the same as in BuildEdgeTable, limited to
		// points that pass the multiple-of-3 test.
		edgePairs = new IndexPair2[ totalVertexCount + 1 ];
		for ( int i = 0; i <= totalVertexCount; i++ )
			edgePairs[ i ] = new IndexPair2();
		for ( outerIndex = 1; outerIndex < vertexCount; outerIndex++ ) {
			if ( isRotationFixed == false ) {
				colorIndex = colorIndex + 1;
				if ( colorIndex > 3 )
					colorIndex = 0;
			}
			// A point whose Start + End is a multiple of 3 adds no edges. There is no apex branch
			// because (0, 0) always fails this test.
			if ( ( ( gridPositions[ outerIndex ].Start + gridPositions[ outerIndex ].End ) % 3 ) != 0 ) {
				// As in BuildEdgeTable, the corner (h, 0) is tested before End == 0, so no search
				// looks for a row past h.
				if ( gridPositions[ outerIndex ].Start == halfFrequency && gridPositions[ outerIndex ].End == 0 ) {
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					// An edge is kept only when the neighbour also passes the test. A rejected
					// neighbour leaves Low written but itemIndex unchanged, so the next edge
					// overwrites that slot. With halfFrequency of at least 2, point (1, 0) keeps
					// (1, 1) and (2, 0) but drops (2, 1), whose sum is 3.
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
				} else if ( gridPositions[ outerIndex ].Start == gridPositions[ outerIndex ].End ) {
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
				} else if ( gridPositions[ outerIndex ].Start == halfFrequency ) {
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
				} else if ( gridPositions[ outerIndex ].End == 0 ) {
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
				} else {
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
					edgePairs[ itemIndex ].Low = outerIndex;
					for ( innerIndex = outerIndex; innerIndex <= vertexCount; innerIndex++ ) {
						if ( gridPositions[ innerIndex ].Start == gridPositions[ outerIndex ].Start + 1 && gridPositions[ innerIndex ].End == gridPositions[ outerIndex ].End + 1 ) {
							break;
						}
					}
					if ( ( ( gridPositions[ innerIndex ].Start + gridPositions[ innerIndex ].End ) % 3 ) != 0 ) {
						edgePairs[ itemIndex ].High = innerIndex;
						itemIndex = itemIndex + 1;
					}
				}
			}
		}
	}
	// ------------------------------------------
	internal double ComputeCosineShift( double value, double angle ) {
		// Returns value minus the cosine of angle in degrees: value 1 and angle 60 give 0.5.
		return value - Math.Cos( angle * valleBex.DEGREES_TO_RADIANS );
	}
	// ------------------------------------------
	internal double ComputeSineProjection( double value, double angle ) {
		// Returns value times the sine of angle in degrees: value 2 and angle 30 give 1.
		return value * Math.Sin( angle * valleBex.DEGREES_TO_RADIANS );
	}
	// ------------------------------------------
	internal double ComputeRadiusFromAngle( double polarAngle, double baseRadius ) {
		// Computes 2r / (1 + cos θ): r at polar 0, 2r at 90 and 4r/3 at 60. The result grows
		// without bound as θ nears 180, where the denominator reaches 0.
		double result = 2 * baseRadius / ( 1 + Math.Cos( polarAngle * valleBex.DEGREES_TO_RADIANS ) );
		return result;
	}
	// ------------------------------------------
	internal double ComputeCentralAngle( double span, double baseRadius ) {
		double sagitta;
		// Turns a span into a polar angle through the sagitta s = span² / 4r and atan(span / (r -
		// s)). For span 1 and radius 1, s = 0.25 and atan(1 / 0.75) = 53.13 degrees. A span of 2r
		// makes r - s zero, the quotient infinite and the angle 90, the same value the brep
		// methods set directly for that case.
		sagitta = span * span / ( 4 * baseRadius );
		return Math.Atan( span / ( baseRadius - sagitta ) ) * valleBex.RADIANS_TO_DEGREES;
	}
	// ------------------------------------------
	internal double FindMaxVertexAngle( double limit ) {
		long sectorCount;
		long step = 0;
		double maxAngle = 0;
		// Without computeCounts only sector 0 is searched.
		if ( computeCounts )
			sectorCount = CountSubdivisions( buckyClass, geoShape );
		else
			sectorCount = 0;
		// Only the first sector of each group is sampled, for example 0, 5, 10 and 15 for a class
		// ONE icosahedron.
		if ( geoShape == GeoTYPE.ICOSAHEDRON )
			step = 5;
		else if ( geoShape == GeoTYPE.OCTAHEDRON )
			step = 4;
		else if ( geoShape == GeoTYPE.TETRAHEDRON )
			step = 3;
		// One record per sector index. Records are filled only at the sampled indices.
		bestSearches = new SearchCursor[ sectorCount + 1 ];
		for ( innerIndex = 0; innerIndex <= sectorCount; innerIndex = innerIndex + step ) {
			if ( geoShape == GeoTYPE.ICOSAHEDRON )
				RotateIcosahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.OCTAHEDRON )
				RotateOctahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.TETRAHEDRON )
				RotateTetrahedronSector( innerIndex );
			// First pass: the largest polar angle that does not exceed limit in this sector,
			// stored with its row and column.
			for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
				if ( rotatedVertices[ outerIndex ].Y <= limit ) {
					if ( rotatedVertices[ outerIndex ].Y > bestSearches[ innerIndex ].Offset ) {
						bestSearches[ innerIndex ].Offset = rotatedVertices[ outerIndex ].Y;
						bestSearches[ innerIndex ].FirstIndex = gridPositions[ outerIndex ].Start;
						bestSearches[ innerIndex ].LastIndex = gridPositions[ outerIndex ].End;
					}
				}
			}
			// maxAngle and bestVertexIndex, which is a row, carry the best result over all sampled
			// sectors.
			if ( bestSearches[ innerIndex ].Offset > maxAngle ) {
				maxAngle = bestSearches[ innerIndex ].Offset;
				bestVertexIndex = bestSearches[ innerIndex ].FirstIndex;
			}
			// The second pass starts from the first pass's result.
			bestSearches[ innerIndex ].Scale = bestSearches[ innerIndex ].Offset;
			bestSearches[ innerIndex ].StartIndex = bestSearches[ innerIndex ].FirstIndex;
			bestSearches[ innerIndex ].EndIndex = bestSearches[ innerIndex ].LastIndex;
			// ringOffset ends at 1, so only the rows directly next to the best row are looked at.
			long ringOffset = 0;
			ringOffset = ringOffset + 1;
			// The pass takes vertices past limit but at most 90 that lie in those rows. The last
			// such vertex in table order wins, not the largest. If a row-3 best sits at 50 and a
			// row-4 vertex at 60 is past a limit of 53.13, the returned angle becomes 60 and
			// bestVertexIndex becomes 4.
			for ( outerIndex = 1; outerIndex <= vertexCount; outerIndex++ ) {
				if ( rotatedVertices[ outerIndex ].Y > limit && ( bestSearches[ innerIndex ].FirstIndex == gridPositions[ outerIndex ].Start + ringOffset || bestSearches[ innerIndex ].FirstIndex == gridPositions[ outerIndex ].Start - ringOffset ) ) {
					if ( rotatedVertices[ outerIndex ].Y <= 90 ) {
						bestSearches[ innerIndex ].Scale = rotatedVertices[ outerIndex ].Y;
						bestSearches[ innerIndex ].StartIndex = gridPositions[ outerIndex ].Start;
						bestSearches[ innerIndex ].EndIndex = gridPositions[ outerIndex ].End;
					}
				}
				if ( bestSearches[ innerIndex ].Scale > maxAngle ) {
					maxAngle = bestSearches[ innerIndex ].Scale;
					bestVertexIndex = bestSearches[ innerIndex ].StartIndex;
				}
			}
		}
		// The brep methods use this value as limit, dropping any face whose three corners all lie
		// past it.
		return maxAngle;
	}
	// ------------------------------------------
	internal int ClipEdgeToBand( SphericalPoint start, SphericalPoint end, double cutoff, double limit ) {
		long ringIndex = 0;
		long columnIndex = 0;
		SphericalPoint apex = new SphericalPoint();
		// The edge comes from the field outerIndex and the sector from innerIndex, and start and
		// end are filled in place. A return of 1 means the edge is dropped; 0 means start and end
		// hold its clipped ends with Cartesian coordinates. An edge with both ends past limit is
		// dropped at once.
		if ( rotatedVertices[ edgePairs[ outerIndex ].Low ].Y > limit && rotatedVertices[ edgePairs[ outerIndex ].High ].Y > limit ) {
			return 1;
		}
		// With both ends inside cutoff, the rotated ends are copied unchanged.
		if ( rotatedVertices[ edgePairs[ outerIndex ].Low ].Y <= cutoff && rotatedVertices[ edgePairs[ outerIndex ].High ].Y <= cutoff ) {
			start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
			end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
			start.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].Y;
			end.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].Y;
			start.Radius = rotatedVertices[ edgePairs[ outerIndex ].Low ].Z;
			end.Radius = rotatedVertices[ edgePairs[ outerIndex ].High ].Z;
		} else if ( rotatedVertices[ edgePairs[ outerIndex ].Low ].Y <= cutoff && rotatedVertices[ edgePairs[ outerIndex ].High ].Y > cutoff ) {
			// With only the High end past cutoff, that end is pulled onto the cutoff polar angle,
			// keeping its azimuth, with its radius from ComputeRadiusFromAngle. The next case does
			// the same for the Low end.
			start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
			end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
			start.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].Y;
			end.PolarAngle = cutoff;
			start.Radius = rotatedVertices[ edgePairs[ outerIndex ].Low ].Z;
			end.Radius = ComputeRadiusFromAngle( end.PolarAngle, radius );
		} else if ( rotatedVertices[ edgePairs[ outerIndex ].Low ].Y > cutoff && rotatedVertices[ edgePairs[ outerIndex ].High ].Y <= cutoff ) {
			start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
			end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
			start.PolarAngle = cutoff;
			end.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].Y;
			start.Radius = ComputeRadiusFromAngle( start.PolarAngle, radius );
			end.Radius = rotatedVertices[ edgePairs[ outerIndex ].High ].Z;
		} else if ( rotatedVertices[ edgePairs[ outerIndex ].Low ].Y > cutoff && rotatedVertices[ edgePairs[ outerIndex ].High ].Y > cutoff ) {
			// Both ends are past cutoff but not both past limit. An edge that crosses rows is
			// kept, with both ends pulled onto cutoff, only when both of its rows are at or beyond
			// bestVertexIndex.
			if ( gridPositions[ edgePairs[ outerIndex ].Low ].Start != gridPositions[ edgePairs[ outerIndex ].High ].Start ) {
				if ( !( gridPositions[ edgePairs[ outerIndex ].Low ].Start > bestVertexIndex - 1 && gridPositions[ edgePairs[ outerIndex ].High ].Start > bestVertexIndex - 1 ) ) {
					return 1;
				}
				start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
				end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
				start.PolarAngle = cutoff;
				end.PolarAngle = cutoff;
				start.Radius = ComputeRadiusFromAngle( start.PolarAngle, radius );
				end.Radius = ComputeRadiusFromAngle( end.PolarAngle, radius );
				start.ComputeCartesian( start );
				end.ComputeCartesian( end );
			} else {
				// A same-row edge is kept for sectors 5 to 9 when its row is bestVertexIndex + 1,
				// and for sectors 10 to 14 when its row is frequency - bestVertexIndex - 1. Both
				// ends are moved onto cutoff.
				if ( ( innerIndex >= 5 && innerIndex <= 9 && gridPositions[ edgePairs[ outerIndex ].High ].Start == bestVertexIndex + 1 )
					 || ( innerIndex >= 10 && innerIndex <= 14 && gridPositions[ edgePairs[ outerIndex ].High ].Start == frequency - bestVertexIndex - 1 ) ) {
					start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
					end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
					start.PolarAngle = cutoff;
					end.PolarAngle = cutoff;
					start.Radius = ComputeRadiusFromAngle( start.PolarAngle, radius );
					end.Radius = ComputeRadiusFromAngle( end.PolarAngle, radius );
				} else if ( gridPositions[ edgePairs[ outerIndex ].Low ].Start == gridPositions[ edgePairs[ outerIndex ].High ].Start ) {
					if ( ( innerIndex >= 5 && innerIndex <= 9 && gridPositions[ edgePairs[ outerIndex ].High ].Start == bestVertexIndex + 1 ) || ( innerIndex >= 10 && innerIndex <= 14 && gridPositions[ edgePairs[ outerIndex ].High ].Start == frequency - bestVertexIndex - 1 ) ) {
						start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
						end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
						start.PolarAngle = cutoff;
						end.PolarAngle = cutoff;
						start.Radius = ComputeRadiusFromAngle( start.PolarAngle, radius );
						end.Radius = ComputeRadiusFromAngle( end.PolarAngle, radius );
					} else if ( ( innerIndex >= 5 && innerIndex <= 9 && gridPositions[ edgePairs[ outerIndex ].High ].Start == bestVertexIndex ) || ( innerIndex >= 10 && innerIndex <= 14 && gridPositions[ edgePairs[ outerIndex ].High ].Start == frequency - bestVertexIndex ) ) {
						// For row bestVertexIndex in sectors 5 to 9, or row frequency -
						// bestVertexIndex in sectors 10 to 14, both ends also go onto cutoff. The
						// edge survives only if TestLineSide does not return 1 for the apex point
						// found below.
						start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
						end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
						start.PolarAngle = cutoff;
						end.PolarAngle = cutoff;
						start.Radius = ComputeRadiusFromAngle( start.PolarAngle, radius );
						end.Radius = ComputeRadiusFromAngle( end.PolarAngle, radius );
						start.ComputeCartesian( start );
						end.ComputeCartesian( end );
						// In sectors 5 to 9 the apex is the point at row + 1 and the larger of the
						// two columns. In sectors 10 to 14 it is at row - 1 and the larger column
						// minus 1.
						if ( innerIndex >= 5 && innerIndex <= 9 ) {
							if ( gridPositions[ edgePairs[ outerIndex ].Low ].End > gridPositions[ edgePairs[ outerIndex ].High ].End )
								columnIndex = gridPositions[ edgePairs[ outerIndex ].Low ].End;
							else
								columnIndex = gridPositions[ edgePairs[ outerIndex ].High ].End;
							ringIndex = gridPositions[ edgePairs[ outerIndex ].Low ].Start + 1;
						} else if ( innerIndex >= 10 && innerIndex <= 14 ) {
							if ( gridPositions[ edgePairs[ outerIndex ].Low ].End > gridPositions[ edgePairs[ outerIndex ].High ].End )
								columnIndex = gridPositions[ edgePairs[ outerIndex ].Low ].End - 1;
							else
								columnIndex = gridPositions[ edgePairs[ outerIndex ].High ].End - 1;
							ringIndex = gridPositions[ edgePairs[ outerIndex ].Low ].Start - 1;
						}
						// Linear search for the apex by row and column.
						for ( auxIndex = 1; auxIndex <= vertexCount; auxIndex++ ) {
							if ( gridPositions[ auxIndex ].Start == ringIndex && gridPositions[ auxIndex ].End == columnIndex ) {
								break;
							}
						}
						// An apex past cutoff is pulled onto it, like the edge ends; otherwise its
						// rotated position is used as it is.
						if ( rotatedVertices[ auxIndex ].Y > cutoff ) {
							apex.PolarAngle = cutoff;
							apex.Radius = ComputeRadiusFromAngle( apex.PolarAngle, radius );
							apex.AzimuthAngle = rotatedVertices[ auxIndex ].X;
						} else {
							apex.PolarAngle = rotatedVertices[ auxIndex ].Y;
							apex.Radius = rotatedVertices[ auxIndex ].Z;
							apex.AzimuthAngle = rotatedVertices[ auxIndex ].X;
						}
						apex.ComputeCartesian( apex );
						if ( TestLineSide( start, end, apex ) == 1 ) {
							return 1;
						}
					} else {
						return 1;
					}
				} else {
					return 1;
				}
			}
		} else {
			// NaN polar angles fail every comparison above and end here, so the edge is dropped.
			return 1;
		}
		// Every path that reaches this point converts both ends to Cartesian coordinates before
		// returning 0.
		start.ComputeCartesian( start );
		end.ComputeCartesian( end );
		return 0;
	}
	// ------------------------------------------
	internal int TestLineSide( SphericalPoint start, SphericalPoint end, SphericalPoint point ) {
		int result = 0;
		// Works on the Cartesian X and Y of the three points: offset is the line's Y at point.X
		// minus point.Y. The result is 1 when the point lies on or above the line and has positive
		// Y, or on or below the line otherwise. For the line from (0, 1) to (2, 1), point (1, 2)
		// gives an offset of -1 and a result of 1, while point (1, 0.5) gives 0.5 and 0.
		double offset = ( end.Y - start.Y ) / ( end.X - start.X ) * ( point.X - start.X ) + start.Y - point.Y;
		if ( point.Y > 0 ) {
			if ( offset <= 0 )
				result = 1;
		} else if ( offset >= 0 ) {
			result = 1;
		}
		return result;
	}
	//-----------------------
	internal Rhino.Geometry.Brep CreateSphereBrep( Rhino.Geometry.Transform transform ) {
		long sectorCount;
		double cutoff = 0;
		double limit = 0;
		SphericalPoint first = new SphericalPoint();
		SphericalPoint second = new SphericalPoint();
		SphericalPoint third = new SphericalPoint();
		if ( computeCounts )
			sectorCount = CountSubdivisions( buckyClass, geoShape );
		else
			sectorCount = 0;
		// A cap angle of exactly 2 * radius cuts at 90 directly. Any other span gets its cutoff
		// from ComputeCentralAngle and its limit from FindMaxVertexAngle. This happens before the
		// sector loop because FindMaxVertexAngle reuses innerIndex and rewrites rotatedVertices.
		// Without a cap, cutoff and limit stay 0 and are never read.
		if ( hasCap ) {
			if ( capAngle == 2 * radius ) {
				cutoff = 90;
				limit = 90;
			} else {
				cutoff = ComputeCentralAngle( capAngle, radius );
				limit = FindMaxVertexAngle( cutoff );
			}
		}
		// Each sector rewrites rotatedVertices before its faces are read.
		for ( innerIndex = 0; innerIndex <= sectorCount; innerIndex++ ) {
			if ( geoShape == GeoTYPE.ICOSAHEDRON )
				RotateIcosahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.OCTAHEDRON )
				RotateOctahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.TETRAHEDRON )
				RotateTetrahedronSector( innerIndex );
			// Faces are read by index into rotatedVertices, so faceTriples from BuildFaceTable
			// must match the current vertexCount.
			for ( outerIndex = 1; outerIndex <= triangleCount; outerIndex++ ) {
				if ( hasCap ) {
					first.Radius = rotatedVertices[ faceTriples[ outerIndex ].First ].Z;
					first.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].X;
					first.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].Y;
					second.Radius = rotatedVertices[ faceTriples[ outerIndex ].Second ].Z;
					second.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].X;
					second.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].Y;
					third.Radius = rotatedVertices[ faceTriples[ outerIndex ].Third ].Z;
					third.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].X;
					third.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].Y;
					// A face with all three corners past limit is skipped. Otherwise each corner
					// past cutoff is pulled onto cutoff, keeping its azimuth, with the cap radius
					// for that angle.
					if ( first.PolarAngle > limit && second.PolarAngle > limit && third.PolarAngle > limit )
						continue;
					else if ( first.PolarAngle > cutoff && second.PolarAngle <= cutoff && third.PolarAngle <= cutoff ) {
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle > cutoff && third.PolarAngle <= cutoff ) {
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle <= cutoff && third.PolarAngle > cutoff ) {
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle > cutoff && third.PolarAngle <= cutoff ) {
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle <= cutoff && third.PolarAngle > cutoff ) {
						// When First and Third are past cutoff and Second is inside, both are
						// pulled in, and the face is skipped when TestLineSide puts the Second
						// corner on or beyond the First-Third line.
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
						first.ComputeCartesian( first );
						second.ComputeCartesian( second );
						third.ComputeCartesian( third );
						if ( TestLineSide( first, third, second ) == 1 )
							continue;
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle > cutoff && third.PolarAngle > cutoff ) {
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle > cutoff && third.PolarAngle > cutoff )
						continue;
					// A face with all three corners past cutoff but not all past limit is skipped
					// by the branch above, so only faces with at least one corner inside cutoff
					// get here.
					first.ComputeCartesian( first );
					second.ComputeCartesian( second );
					third.ComputeCartesian( third );
					// law of cosines for the face angles
					double sideA = third.DistanceTo( first, second );
					double sideB = first.DistanceTo( second, third );
					double sideC = second.DistanceTo( third, first );
					double angleA = Math.Acos( ( sideC * sideC + sideA * sideA - sideB * sideB ) / ( 2 * sideC * sideA ) ) * valleBex.RADIANS_TO_DEGREES;
					double angleB = Math.Asin( sideC * Math.Sin( angleA * valleBex.DEGREES_TO_RADIANS ) / sideB ) * valleBex.RADIANS_TO_DEGREES;
					double angleC = 180 - angleA - angleB;
				} else {
					// Without a cap the rotated corners are converted unchanged.
					first.Radius = rotatedVertices[ faceTriples[ outerIndex ].First ].Z;
					first.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].X;
					first.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].Y;
					first.ComputeCartesian( first );
					second.Radius = rotatedVertices[ faceTriples[ outerIndex ].Second ].Z;
					second.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].X;
					second.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].Y;
					second.ComputeCartesian( second );
					third.Radius = rotatedVertices[ faceTriples[ outerIndex ].Third ].Z;
					third.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].X;
					third.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].Y;
					third.ComputeCartesian( third );
				}
			}
		}
		return null;
	}
	// ------------------------------------------
	internal Rhino.Geometry.Brep CreateJoinedSphereBrep( Rhino.Geometry.Transform transform ) {
		// The model tolerance is read from Rhino's active document, so one must be open.
		double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
		long sectorCount = 0;
		double cutoff = 0;
		double limit = 0;
		SphericalPoint first = new SphericalPoint();
		SphericalPoint second = new SphericalPoint();
		SphericalPoint third = new SphericalPoint();
		if ( computeCounts )
			sectorCount = CountSubdivisions( buckyClass, geoShape );
		else
			sectorCount = 0;
		// The cutoff and limit setup matches CreateSphereBrep and, for the same reason, happens
		// before the sector loop.
		if ( hasCap ) {
			if ( capAngle == 2 * radius ) {
				cutoff = 90;
				limit = 90;
			} else {
				cutoff = ComputeCentralAngle( capAngle, radius );
				limit = FindMaxVertexAngle( cutoff );
			}
		}
		if ( isRotationFixed == false ) {
			colorIndex = 0;
		}
		List<Rhino.Geometry.Brep> breps = new List<Rhino.Geometry.Brep>();
		for ( innerIndex = 0; innerIndex <= sectorCount; innerIndex++ ) {
			if ( geoShape == GeoTYPE.ICOSAHEDRON )
				RotateIcosahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.OCTAHEDRON )
				RotateOctahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.TETRAHEDRON )
				RotateTetrahedronSector( innerIndex );
			for ( outerIndex = 1; outerIndex <= triangleCount; outerIndex++ ) {
				if ( isRotationFixed == false ) {
					colorIndex = colorIndex + 1;
					if ( colorIndex > 3 )
						colorIndex = 0;
				}
				// The corner clipping is the same as in CreateSphereBrep: faces wholly past limit
				// or wholly past cutoff are skipped, and corners past cutoff are pulled onto it.
				if ( hasCap ) {
					first.Radius = rotatedVertices[ faceTriples[ outerIndex ].First ].Z;
					first.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].X;
					first.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].Y;
					second.Radius = rotatedVertices[ faceTriples[ outerIndex ].Second ].Z;
					second.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].X;
					second.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].Y;
					third.Radius = rotatedVertices[ faceTriples[ outerIndex ].Third ].Z;
					third.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].X;
					third.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].Y;
					if ( first.PolarAngle > limit && second.PolarAngle > limit && third.PolarAngle > limit )
						continue;
					else if ( first.PolarAngle > cutoff && second.PolarAngle <= cutoff && third.PolarAngle <= cutoff ) {
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle > cutoff && third.PolarAngle <= cutoff ) {
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle <= cutoff && third.PolarAngle > cutoff ) {
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle > cutoff && third.PolarAngle <= cutoff ) {
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle <= cutoff && third.PolarAngle > cutoff ) {
						first.PolarAngle = cutoff;
						first.Radius = ComputeRadiusFromAngle( first.PolarAngle, radius );
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
						first.ComputeCartesian( first );
						second.ComputeCartesian( second );
						third.ComputeCartesian( third );
						if ( TestLineSide( first, third, second ) == 1 )
							continue;
					} else if ( first.PolarAngle <= cutoff && second.PolarAngle > cutoff && third.PolarAngle > cutoff ) {
						second.PolarAngle = cutoff;
						second.Radius = ComputeRadiusFromAngle( second.PolarAngle, radius );
						third.PolarAngle = cutoff;
						third.Radius = ComputeRadiusFromAngle( third.PolarAngle, radius );
					} else if ( first.PolarAngle > cutoff && second.PolarAngle > cutoff && third.PolarAngle > cutoff )
						continue;
					first.ComputeCartesian( first );
					second.ComputeCartesian( second );
					third.ComputeCartesian( third );
					// law of cosines for the face angles
					double sideA = third.DistanceTo( first, second );
					double sideB = first.DistanceTo( second, third );
					double sideC = second.DistanceTo( third, first );
					double angleA = Math.Acos( ( sideC * sideC + sideA * sideA - sideB * sideB ) / ( 2 * sideC * sideA ) ) * valleBex.RADIANS_TO_DEGREES;
					double angleB = Math.Asin( sideC * Math.Sin( angleA * valleBex.DEGREES_TO_RADIANS ) / sideB ) * valleBex.RADIANS_TO_DEGREES;
					double angleC = 180 - angleA - angleB;
				} else {
					first.Radius = rotatedVertices[ faceTriples[ outerIndex ].First ].Z;
					first.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].X;
					first.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].First ].Y;
					first.ComputeCartesian( first );
					second.Radius = rotatedVertices[ faceTriples[ outerIndex ].Second ].Z;
					second.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].X;
					second.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Second ].Y;
					second.ComputeCartesian( second );
					third.Radius = rotatedVertices[ faceTriples[ outerIndex ].Third ].Z;
					third.AzimuthAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].X;
					third.PolarAngle = rotatedVertices[ faceTriples[ outerIndex ].Third ].Y;
					third.ComputeCartesian( third );
				}
				// Each face that survives becomes a three-corner brep, is moved by transform and
				// is collected in sector-then-face order. A null result, where Rhino cannot build
				// the face, is left out.
				Rhino.Geometry.Brep face = Rhino.Geometry.Brep.CreateFromCornerPoints( new Rhino.Geometry.Point3d ( first.X, first.Y, first.Z ), new Rhino.Geometry.Point3d( second.X, second.Y, second.Z ), new Rhino.Geometry.Point3d( third.X, third.Y, third.Z ), tolerance );
				if ( face != null ) {
					face.Transform( transform );
					breps.Add( face );
				}
			}
		}
		// All faces are joined at the model tolerance, and only the first brep of the join result
		// is returned.
		Rhino.Geometry.Brep joined = Rhino.Geometry.Brep.JoinBreps( breps, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance )[ 0 ];
		return joined;
	}
	// ------------------------------------------
	internal List<Rhino.Geometry.Curve> CreateSegmentCurves( Rhino.Geometry.Transform transform, double width, double height ) {
		// Uses GetSegmentLines, whose end points keep edge order. The width and height go to the
		// structure curve builder unchanged.
		List<Rhino.Geometry.Curve> curves = GetSegmentLines( transform ).ConvertAll( line => (Rhino.Geometry.Curve) new Rhino.Geometry.LineCurve( line ) );
		return PolylineGeometry.CurveBrepBuilder.CreateScaledStructureCurves( curves, 0, 0, int.MaxValue, 0, width, height );
	}
	// ------------------------------------------
	internal List<Rhino.Geometry.Line> GetSegmentLines( Rhino.Geometry.Transform transform ) {
		long sectorCount;
		SphericalPoint start = new SphericalPoint();
		SphericalPoint end = new SphericalPoint();
		// Without computeCounts only sector 0 is turned into lines.
		if ( computeCounts )
			sectorCount = CountSubdivisions( buckyClass, geoShape );
		else
			sectorCount = 0;
		List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
		// lineCount mirrors lines.Count; it starts at 0 and grows with each line added.
		int lineCount = lines.Count;
		// Two ends count as the same point within twice the model tolerance, so a tolerance of
		// 0.001 becomes 0.002.
		double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2;
		int index = 0;
		for ( innerIndex = 0; innerIndex <= sectorCount; innerIndex++ ) {
			if ( geoShape == GeoTYPE.ICOSAHEDRON )
				RotateIcosahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.OCTAHEDRON )
				RotateOctahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.TETRAHEDRON )
				RotateTetrahedronSector( innerIndex );
			// Every edge of every sector is converted, so edges that coincide across sectors turn
			// up more than once and are removed by the scan below.
			for ( outerIndex = 1; outerIndex <= edgeCount; outerIndex++ ) {
				start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
				end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
				start.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].Y;
				end.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].Y;
				start.Radius = rotatedVertices[ edgePairs[ outerIndex ].Low ].Z;
				end.Radius = rotatedVertices[ edgePairs[ outerIndex ].High ].Z;
				// Conversion happens before transform is applied to the Rhino points, so the
				// duplicate test compares transformed positions.
				start.ComputeCartesian( start );
				end.ComputeCartesian( end );
				Rhino.Geometry.Point3d from = new Rhino.Geometry.Point3d ( start.X, start.Y, start.Z );
				Rhino.Geometry.Point3d to = new Rhino.Geometry.Point3d ( end.X, end.Y, end.Z );
				from.Transform( transform );
				to.Transform( transform );
				Rhino.Geometry.Line line = new Rhino.Geometry.Line( from, to );
				// skip lines that duplicate an existing one in either direction
				for ( index = 0; index < lineCount; index++ ) {
					// The scan is linear over all kept lines, so the total work grows with the
					// square of the line count.
					double distance = lines[ index ].From.DistanceTo( from );
					if ( distance < tolerance ) {
						distance = lines[ index ].To.DistanceTo( to );
						if ( distance < tolerance ) {
							break;
						}
					}
					// Reversed match: the new start lies near an old end and the new end near that
					// line's start.
					distance = lines[ index ].To.DistanceTo( from );
					if ( distance < tolerance ) {
						distance = lines[ index ].From.DistanceTo( to );
						if ( distance < tolerance )
							break;
					}
				}
				// index reaches lineCount only when the scan finished without a break, meaning no
				// duplicate was found.
				if ( index >= lineCount ) {
					lines.Add( line );
					lineCount = lineCount + 1;
				}
			}
		}
		return lines;
	}
	// ------------------------------------------
	// orders the end points of each line so that duplicates can be recognised
	internal List<Rhino.Geometry.Line> GetOrientedSegmentLines( Rhino.Geometry.Transform transform ) {
		long sectorCount;
		SphericalPoint start = new SphericalPoint();
		SphericalPoint end = new SphericalPoint();
		if ( computeCounts )
			sectorCount = CountSubdivisions( buckyClass, geoShape );
		else
			sectorCount = 0;
		List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
		int lineCount = lines.Count;
		double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2;
		int index = 0;
		// When triangle centres are skipped, this overwrites the shared edgeCount with the strip
		// total. Any later method that loops
		// to edgeCount sees the new value until ComputeFrequencyCounts or ApplyClassTopology
		// resets it.
		if ( skipTriangleCenters )
			edgeCount = stripTotal;
		for ( innerIndex = 0; innerIndex <= sectorCount; innerIndex++ ) {
			if ( geoShape == GeoTYPE.ICOSAHEDRON )
				RotateIcosahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.OCTAHEDRON )
				RotateOctahedronSector( innerIndex );
			else if ( geoShape == GeoTYPE.TETRAHEDRON )
				RotateTetrahedronSector( innerIndex );
			for ( outerIndex = 1; outerIndex <= edgeCount; outerIndex++ ) {
				start.Radius = rotatedVertices[ edgePairs[ outerIndex ].Low ].Z;
				start.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].X;
				start.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].Low ].Y;
				start.ComputeCartesian( start );
				end.Radius = rotatedVertices[ edgePairs[ outerIndex ].High ].Z;
				end.AzimuthAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].X;
				end.PolarAngle = rotatedVertices[ edgePairs[ outerIndex ].High ].Y;
				end.ComputeCartesian( end );
				Rhino.Geometry.Point3d from = new Rhino.Geometry.Point3d ( start.X, start.Y, start.Z );
				Rhino.Geometry.Point3d to = new Rhino.Geometry.Point3d ( end.X, end.Y, end.Z );
				// swap holds a copy of the end point so the two can be exchanged. Point3d is a
				// value type, so these assignments copy coordinates.
				Rhino.Geometry.Point3d swap = new Rhino.Geometry.Point3d ( to.X, to.Y, to.Z );
				// The two ends are ordered by untransformed X, then Y, then Z, so copies of a shared
				// edge mostly run the same way.
				if ( start.X > end.X ) {
					to = from;
					from = swap;
				} else if ( start.X == end.X ) {
					if ( start.Y > end.Y ) {
						to = from;
						from = swap;
					} else if ( start.Y == end.Y && start.Z > end.Z ) {
						to = from;
						from = swap;
					}
				}
				// The transform is applied after the ordering, so a transform that mirrors or
				// rotates does not change which end becomes From.
				from.Transform( transform );
				to.Transform( transform );
				Rhino.Geometry.Line line = new Rhino.Geometry.Line( from, to );
				// skip lines that duplicate an existing one; ends equal in X or Y up to rounding can
				// still come out in either order, so the reversed copy is tested too
				for ( index = 0; index < lineCount; index++ ) {
					double distance = lines[ index ].From.DistanceTo( from );
					if ( distance < tolerance ) {
						distance = lines[ index ].To.DistanceTo( to );
						if ( distance < tolerance )
							break;
					}
					if ( lines[ index ].To.DistanceTo( from ) < tolerance && lines[ index ].From.DistanceTo( to ) < tolerance )
						break;
				}
				if ( index >= lineCount ) {
					lines.Add( line );
					lineCount = lineCount + 1;
				}
			}
		}
		return lines;
	}
	// ------------------------------------------
	internal Rhino.Geometry.Brep CreateSegmentBrep( Rhino.Geometry.Transform transform, double width, double height ) {
		// Uses the oriented lines, so when skipTriangleCenters is set, edgeCount is switched to
		// stripTotal first.
		List<Rhino.Geometry.Curve> curves = GetOrientedSegmentLines( transform ).ConvertAll( line => (Rhino.Geometry.Curve) new Rhino.Geometry.LineCurve( line ) );
		List<Rhino.Geometry.Brep> breps = PolylineGeometry.CurveBrepBuilder.CreateStructureBreps( curves, 0, 0, 0, int.MaxValue, 0, width, height );
		Rhino.Geometry.Brep[] joined;
		// Joins the structure breps with a tolerance of 2.1 times width, which is 1.05 for a width
		// of 0.5.
		joined = Rhino.Geometry.Brep.JoinBreps( breps, 2.1 * width );
		// GetUpperBound(0) is -1 for an empty array, so null is returned when the join yields
		// nothing.
		if ( joined.GetUpperBound( 0 ) >= 0 )
			return joined[ 0 ];
		return null;
	}
	// ------------------------------------------
	internal List<Rhino.Geometry.Curve> CreateOrientedCurves( Rhino.Geometry.Transform transform, double width, double height ) {
		// Works like CreateSegmentCurves but starts from the oriented, end-ordered lines, so
		// calling it also applies the stripTotal edgeCount when centres are skipped.
		List<Rhino.Geometry.Line> lines = GetOrientedSegmentLines( transform );
		return PolylineGeometry.CurveBrepBuilder.CreateScaledStructureCurves( lines.ConvertAll( line => (Rhino.Geometry.Curve) new Rhino.Geometry.LineCurve( line ) ), 0, 0, int.MaxValue, 0, width, height );
	}
}
// ------------------------------------------
