/// <summary>
/// Holds shared component defaults: a category and subcategory looked up through StringTable.nqc,
/// and an icon from resources, all set once by the static constructor.
/// </summary>
internal class ComponentAssets
{
    internal static string DefaultCategory;
    internal static string DefaultSubCategory;
    internal static System.Drawing.Bitmap DefaultIcon;
    static ComponentAssets()
    {
        DefaultCategory = StringTable.nqc(34854);
        DefaultSubCategory = StringTable.nqc(34871);
        DefaultIcon = ZenviNia.Properties.Resources.Icon36;
    }
}
