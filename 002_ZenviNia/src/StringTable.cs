// Stand-in for the obfuscator's string table (the same table that 001 names ggLanguage): its data is not in
// the sources, so it decodes nothing and gives a stable placeholder made only from the id.
internal static class StringTable
{
    internal static string Get(int id) => "S" + id;
    internal static string GetString(int id) => Get(id);
    internal static string nqc(int id) => Get(id);
    // Entries that 001 reads by field name: the name is the id, folded into a number.
    internal static string Get(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name)
            hash = (hash ^ c) * 16777619;
        return Get((int)(hash % 100000));
    }
}

internal static class ggLanguage
{
    internal static readonly string and = StringTable.Get(nameof(and)), closestPoints = StringTable.Get(nameof(closestPoints)),
        commandPointClosest = StringTable.Get(nameof(commandPointClosest)), commandPointsToPoints = StringTable.Get(nameof(commandPointsToPoints)),
        Ends = StringTable.Get(nameof(Ends)), Exclude = StringTable.Get(nameof(Exclude)), getInOut = StringTable.Get(nameof(getInOut)),
        getSrfCircleIntersction = StringTable.Get(nameof(getSrfCircleIntersction)), getSurface = StringTable.Get(nameof(getSurface)),
        ggDividerClosing = StringTable.Get(nameof(ggDividerClosing)), ggDividerComma = StringTable.Get(nameof(ggDividerComma)),
        importPointCloud = StringTable.Get(nameof(importPointCloud)), Include = StringTable.Get(nameof(Include)),
        MaxNodeMove = StringTable.Get(nameof(MaxNodeMove)), ObjectIgnore = StringTable.Get(nameof(ObjectIgnore)),
        Pnt1 = StringTable.Get(nameof(Pnt1)), Pnt2 = StringTable.Get(nameof(Pnt2)), Pnt3 = StringTable.Get(nameof(Pnt3)), Pnt4 = StringTable.Get(nameof(Pnt4)),
        PointCloseTol = StringTable.Get(nameof(PointCloseTol)), pointIgnoreTol = StringTable.Get(nameof(pointIgnoreTol)),
        PointSpacing = StringTable.Get(nameof(PointSpacing)), triangulatePoint2 = StringTable.Get(nameof(triangulatePoint2)),
        triangulatePoint3 = StringTable.Get(nameof(triangulatePoint3)), triangulatePoints1 = StringTable.Get(nameof(triangulatePoints1)),
        triangulateSelect = StringTable.Get(nameof(triangulateSelect));
}
