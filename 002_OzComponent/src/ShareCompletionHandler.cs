/*
 * Declares a Windows Runtime callback that reports a share identifier, a message string and a
 * string-keyed dictionary of untyped object values.
 */
namespace OzComponent
{
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.GuidAttribute(457523801, 8127, 24115, 119, 159, 35, 87, 190, 129, 197, 235)]
    public delegate void ShareCompletionHandler([global::System.Runtime.InteropServices.In]string shareId, [global::System.Runtime.InteropServices.In]string message, [global::System.Runtime.InteropServices.In]global::System.Collections.Generic.IDictionary<string, object> dictionary);
}
