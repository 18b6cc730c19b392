using System.Runtime.InteropServices;

namespace OzComponent
{
    /// <summary>
    /// Handles loaded album information.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(480330025, 58183, 23394, 83, 84, 212, 107, 251, 249, 152, 75)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public delegate void LoadAlbumInfoHandler([In] OzComponent.OzAlbum albumItem);
}
