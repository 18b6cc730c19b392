/*
 * Declares a Windows Runtime callback type that receives an asset identifier and a path string for
 * that asset.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(812615265, 25085, 23952, 74, 56, 40, 124, 246, 242, 99, 189)]
    public delegate void LoadAssetHandler([global::System.Runtime.InteropServices.In]string assetId, [global::System.Runtime.InteropServices.In]string assetPath);
}
