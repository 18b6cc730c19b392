using System.Runtime.InteropServices;

namespace OzComponent
{
    /// <summary>
    /// Handles the number of albums loaded for a catalog.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(2667226965, 19136, 22771, 64, 66, 160, 99, 191, 113, 114, 148)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public delegate void LoadAlbumCountInCatalogHandler([In] System.String catalogId, [In] System.Int32 albumCountInCatalog);
}
