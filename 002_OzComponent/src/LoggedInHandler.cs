/*
 * Declares a callback taking one full-name string, the same shape as LoadLoggedInUserInfoHandler
 * but a separate delegate type with its own identifier.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(244822877, 4845, 23845, 97, 22, 134, 207, 4, 237, 208, 175)]
    public delegate void LoggedInHandler([global::System.Runtime.InteropServices.In]string fullName);
}
