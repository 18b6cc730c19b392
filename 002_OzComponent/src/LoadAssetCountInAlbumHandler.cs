using System.Runtime.InteropServices;

namespace OzComponent
{
    /// <summary>
    /// Handles the number of assets loaded for an album.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(2805198600, 17585, 22472, 107, 94, 158, 7, 139, 255, 175, 134)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public delegate void LoadAssetCountInAlbumHandler([In] System.String catalogId, [In] System.String albumId, [In] System.Int32 assetCountInAlbum);
}
