// Project code: global constants for section names, keywords, record delimiters and unit symbols.

/// <summary>
/// Property id given to the beam members that wire-frame patterns create (property 1, the default
/// section, as in StructElem.createBeam).
/// </summary>
internal static class MemberType
{
    internal const int Beam = 1;
}

/// <summary>
/// Markers in section definitions and keys.
/// </summary>
internal static class GGKeywords
{
    internal const string ggBrep = "GGBREP";
    internal const string ggCap = "NOCAP";
    internal const string ggMesh = "MESH";
    internal static readonly char[] ggIJK_SEP = { '|' };
}

/// <summary>
/// Element records: "ELEM|id|guid|label|comment|..." and names "ELEM:id".
/// </summary>
internal static class ConstNames
{
    internal const string Elem = "ELEM";
    internal const string cFieldDelim = "|";
    internal const string cColonDelim = ":";
}

/// <summary>
/// Three-point fillet arcs: for a quarter arc of radius r in a corner, the arc's middle point
/// lies r * MidpointFactor from the arc centre along each axis, which is r * DiagonalFactor from the two
/// tangent points' corner.
/// </summary>
internal static class ArcSettings
{
    internal const double MidpointFactor = 0.70710678118654752;
    internal const double DiagonalFactor = 1 - MidpointFactor;
}

/// <summary>
/// Section type keywords read from the second token of a section description ("SECT RHS 200 100
/// 6 6" and the like), compared without case.
/// </summary>
internal static class StructPropsType
{
    internal const string mRect = "RECT";
    internal const string mRHS = "RHS";
    internal const string mBox = "BOX";
    internal const string mI = "I";
    internal const string mBI = "BI";
    internal const string mT = "T";
    internal const string mTZ = "TZ";
    internal const string mL = "L";
    internal const string mAngle = "ANGLE";
    internal const string mAngleFlipped = "ANGLEFLIPPED";
    internal const string mAngleTapered = "ANGLETAPERED";
    internal const string mChannel = "CHANNEL";
    internal const string mChannelBoxed = "CHANNELBOXED";
    internal const string mCHS = "CHS";
    internal const string mCircle = "CIRCLE";
    internal const string mCustomGeom = "CUSTOMGEOM";
    internal const string mElongatedCirc = "ELONGATEDCIRC";
    internal const string mFieldBox = "FIELDBOX";
    internal const string mRectCircular = "RECTCIRCULAR";
    internal const string mTapI = "TAPI";
    internal const string mTapT = "TAPT";
}

/// <summary>
/// Length unit symbols. Units.getXformUnitToSI reads DefaultInchSymbol2 as feet.
/// </summary>
internal static class FeetAndInchesForm
{
    internal const string DefaultMillimetreSymbol = "mm";
    internal const string DefaultCentimetreSymbol = "cm";
    internal const string DefaultMetreSymbol = "m";
    internal const string DefaultInchSymbol = "in";
    internal const string DefaultInchSymbol2 = "ft";
}
