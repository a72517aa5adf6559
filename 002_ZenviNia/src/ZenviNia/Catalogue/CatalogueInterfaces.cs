// Project code: the two interfaces the generic catalogue classes in CatalogueBase.cs are constrained on.

namespace ZenviNia.Catalogue
{
    /// <summary>
    /// An item that can be held in a CatalogueCollection.
    /// </summary>
    public interface ICatalogueCollectionItem
    {
    }

    /// <summary>
    /// A region catalogue read from an external source, converted into the plug-in's own
    /// collections when CatalogueBase.load runs.
    /// </summary>
    public interface IExternalRegionCollection
    {
        CatalogueRegionCollection<T> convert<T>(ExternalRegionCatalogueFilter filter) where T : class, ICatalogueCollectionItem, new();
    }
}
