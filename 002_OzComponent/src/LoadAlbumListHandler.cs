using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OzComponent
{
    /// <summary>
    /// Handles a loaded page of albums.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(724736922, 49890, 22431, 82, 36, 65, 224, 12, 56, 195, 184)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public delegate void LoadAlbumListHandler([In] IDictionary<System.String, OzComponent.OzAlbum> albumsInfo, [In] System.Int32 pageNo);
}
