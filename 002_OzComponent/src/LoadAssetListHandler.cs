/*
 * Declares a Windows Runtime callback that receives a string-keyed dictionary of OzAsset values
 * plus an integer page number.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(1596296857, 47040, 23087, 96, 50, 119, 181, 207, 55, 76, 9)]
    public delegate void LoadAssetListHandler([global::System.Runtime.InteropServices.In]global::System.Collections.Generic.IDictionary<string, global::OzComponent.OzAsset> assetsInfo, [global::System.Runtime.InteropServices.In]int pageNo);
}
