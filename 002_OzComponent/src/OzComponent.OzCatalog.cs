using WFM = global::Windows.Foundation.Metadata;
#pragma warning disable 169            // Disable "never used" warnings

namespace OzComponent
{
    /// <summary>
    /// Activatable runtime class; instances appear as values in the catalog map of
    /// LoadCatalogListHandler.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzCatalog : global::OzComponent.IOzCatalogClass
    {
        public extern OzCatalog();
    }
}
