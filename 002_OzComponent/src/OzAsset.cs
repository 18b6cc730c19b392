/*
 * Holds per-asset fields in a sealed, activatable Windows Runtime class of settable properties,
 * with no validation.
 */
using WFM = global::Windows.Foundation.Metadata;

namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzAsset
    {
        public string AssetId { get; set; }
        public string SubType { get; set; }
        public string CreatedTime { get; set; }
        public string UpdatedTime { get; set; }
        /// <summary>
        /// Rendition links are plain strings and stay null until set.
        /// </summary>
        public string Link144Rendition { get; set; }
        public string Link2XRendition { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
