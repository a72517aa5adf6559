using Rhino.Geometry;

/// <summary>
/// Holds a polyline and, if given, the tangents at its two ends.
/// </summary>
internal class PolylineFrame
{
    /// <summary>
    /// The polyline.
    /// </summary>
    internal Polyline Path = null;

    /// <summary>
    /// The direction at the start of the path (if any)
    /// </summary>
    internal Vector3d StartTangent = Vector3d.Unset;

    /// <summary>
    /// The direction at the end of the path (if any)
    /// </summary>
    internal Vector3d EndTangent = Vector3d.Unset;

    /// <summary>
    /// Constructor for a path without directions
    /// </summary>
    /// <param name="a_data">
    /// The polyline.
    /// </param>
    internal PolylineFrame(Polyline a_data) => Path = a_data;

    /// <summary>
    /// Constructor for a path with directions at its ends
    /// </summary>
    /// <param name="a_data">
    /// The polyline.
    /// </param>
    /// <param name="a_start">
    /// The direction at the start.
    /// </param>
    /// <param name="a_end">
    /// The direction at the end.
    /// </param>
    internal PolylineFrame(Polyline a_data, Vector3d a_start, Vector3d a_end) : this(a_data)
    {
        // The tangents are stored as passed; nothing here checks them against the polyline ends.
        StartTangent = a_start;
        EndTangent = a_end;
    }
}
