/*
 * Holds catalog fields in a sealed, activatable Windows Runtime class of settable properties, with
 * asset and album URLs kept as strings.
 */
using WFM = global::Windows.Foundation.Metadata;

namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzCatalog
    {
        public string CatalogId { get; set; }
        public string CatalogName { get; set; }
        public string CreatedTime { get; set; }
        public string UpdatedTime { get; set; }
        public string AssetUrl { get; set; }
        public string AlbumUrl { get; set; }
        public string SubType { get; set; }
        /// <summary>
        /// This count is zero until set, and nothing in this class ties it to an album list.
        /// </summary>
        public int AlbumCount { get; set; }
    }
}
