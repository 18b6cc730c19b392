/*
 * Holds album fields in a sealed, activatable Windows Runtime class of settable properties with no
 * validation or other logic.
 */
using WFM = global::Windows.Foundation.Metadata;

namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzAlbum
    {
        public string AlbumId { get; set; }
        public string AlbumName { get; set; }
        public string CatalogId { get; set; }
        /// <summary>
        /// Timestamps stay strings, so this class does no date parsing or format checking.
        /// </summary>
        public string CreatedTime { get; set; }
        public string UpdatedTime { get; set; }
        public string NextUrl { get; set; }
        public string ThumbAssetId { get; set; }
        public string ThumbAssetOzPath { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// The only numeric field; it is zero until set.
        /// </summary>
        public int CountOfAssets { get; set; }
    }
}
