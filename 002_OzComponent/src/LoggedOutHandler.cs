/*
 * Declares a Windows Runtime callback that receives a user identifier string rather than a full
 * name.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(906992196, 9066, 24344, 86, 66, 238, 249, 148, 163, 45, 106)]
    public delegate void LoggedOutHandler([global::System.Runtime.InteropServices.In]string userId);
}
