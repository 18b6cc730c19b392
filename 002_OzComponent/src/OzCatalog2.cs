namespace OzComponent
{
    /// <summary>
    /// OzCatalog class implementation.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(16777216u)]
    internal sealed class OzCatalog2 : IOzCatalogClass { }
}
