using WFM = global::Windows.Foundation.Metadata;
#pragma warning disable 169            // Disable "never used" warnings

namespace OzComponent
{
    /// <summary>
    /// Activatable runtime class; instances appear as values in the asset map of
    /// LoadAssetListHandler.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(16777216U)]
    public sealed class OzAsset : global::OzComponent.IOzAssetClass
    {
        public extern OzAsset();
    }
}
