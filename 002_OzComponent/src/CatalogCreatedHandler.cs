namespace OzComponent
{
    /// <summary>
    /// Handle Catalog Created events.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(2714432251, 3461, 21442, 103, 201, 12, 96, 187, 178, 231, 230)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public delegate void CatalogCreatedHandler();
}
