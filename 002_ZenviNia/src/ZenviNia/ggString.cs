/// <summary>
/// Text appended to the names of components kept only for old definitions.
/// </summary>
internal static class ggString
{
    internal const string OBSOLETE = " OBSOLETE";
}
