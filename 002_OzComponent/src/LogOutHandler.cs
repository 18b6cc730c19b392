/*
 * Declares a Windows Runtime callback with no parameters and no return value.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(1143648725, 50228, 20615, 127, 245, 87, 186, 184, 2, 59, 41)]
    public delegate void LogOutHandler();
}
