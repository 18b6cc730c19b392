namespace OzComponent
{
    /// <summary>
    /// Oz Asset Class
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(16777216u)]
    internal sealed class OzAsset2 : IOzAssetClass
    {
    }
}
