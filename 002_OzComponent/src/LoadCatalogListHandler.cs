/*
 * Declares a Windows Runtime callback that receives OzCatalog values in a string-keyed dictionary,
 * with no page number, unlike the asset list callback.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(1072780201, 53455, 24325, 86, 62, 244, 135, 2, 239, 27, 109)]
    public delegate void LoadCatalogListHandler([global::System.Runtime.InteropServices.In]global::System.Collections.Generic.IDictionary<string, global::OzComponent.OzCatalog> catalogsInfo);
}
