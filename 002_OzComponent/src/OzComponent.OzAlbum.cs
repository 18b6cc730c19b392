using WFM = global::Windows.Foundation.Metadata;
#pragma warning disable 169            // Disable "never used" warnings

namespace OzComponent
{
    /// <summary>
    /// Activatable runtime class, so WinRT callers can construct it through its default
    /// constructor.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzAlbum : global::OzComponent.IOzAlbumClass
    {
        public extern OzAlbum();
    }
}
