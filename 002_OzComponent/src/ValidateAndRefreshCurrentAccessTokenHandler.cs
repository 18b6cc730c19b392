/*
 * Declares a Windows Runtime callback that carries a single boolean result and returns nothing.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(2954481431, 45544, 24186, 119, 49, 148, 149, 197, 94, 26, 29)]
    public delegate void ValidateAndRefreshCurrentAccessTokenHandler([global::System.Runtime.InteropServices.In]bool result);
}
