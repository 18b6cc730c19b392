/*
 * Declares a Windows Runtime callback that takes an asset identifier, two JSON objects (one for
 * link details, one for payload details) and a file path string.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(1846170953, 51005, 22133, 65, 8, 234, 36, 38, 180, 87, 171)]
    public delegate void LoadAssetInfoHandler([global::System.Runtime.InteropServices.In]string assetId, [global::System.Runtime.InteropServices.In]global::Windows.Data.Json.JsonObject linksInfo, [global::System.Runtime.InteropServices.In]global::Windows.Data.Json.JsonObject assetPayloadInfo, [global::System.Runtime.InteropServices.In]string filePath);
}
