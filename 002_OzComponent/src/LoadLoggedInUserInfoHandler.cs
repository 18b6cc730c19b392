/*
 * Declares a Windows Runtime callback that receives a single full-name string and returns nothing.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(3657441687, 28503, 24158, 90, 155, 110, 172, 87, 28, 174, 229)]
    public delegate void LoadLoggedInUserInfoHandler([global::System.Runtime.InteropServices.In]string fullName);
}
