/// <summary>
/// Empty internal class; it declares no members, fields or behaviour.
/// </summary>
internal class DefaultHolder
{
}
