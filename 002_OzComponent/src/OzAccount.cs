namespace OzComponent
{
    /// <summary>
    /// Oz Account Class Implementation.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(16777216u)]
    internal sealed class OzAccount : IOzAccountClass { }
}
