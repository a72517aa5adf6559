// Project code: small global enums used across the structure and panel code.

/// <summary>
/// State of one sorted edge of a SurfaceNode2 while PanelSurfaceBuilder walks the panel graph.
/// New arrays start as Available.
/// </summary>
internal enum EdgeSegment
{
    Available,
    Processed,
    Boundary
}

/// <summary>
/// State of the gap between two neighbours of a NetworkNode while NetworkModel walks cells. New
/// arrays start as RAW; PERIM marks an outer boundary gap.
/// </summary>
internal enum NeighbourGap
{
    RAW,
    VISITED,
    PERIM
}

/// <summary>
/// Whether a section record is taken about its principal axes (read by name from section text).
/// </summary>
public enum ACCEPT
{
    NO,
    YES
}

/// <summary>
/// Insert point of a swept profile. Converted to IfcCardinalPointReference by name, so the names
/// match it; the order puts MID at 6, the sweep component's default.
/// </summary>
public enum InsertPoint
{
    DEFAULT,
    CENTROID,
    BOTLEFT,
    BOTMID,
    BOTRIGHT,
    MIDLEFT,
    MID,
    MIDRIGHT,
    TOPLEFT,
    TOPMID,
    TOPRIGHT
}
