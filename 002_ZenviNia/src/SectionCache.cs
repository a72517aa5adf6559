/// <summary>
/// Plain holder for a cached area, a cached inertia and an array of cached values, created through
/// a parameterless internal constructor.
/// </summary>
internal class SectionCache
{
    internal double CachedArea;
    internal double CachedInertia;
    internal double[] CachedValues;
    internal SectionCache() { }
}
