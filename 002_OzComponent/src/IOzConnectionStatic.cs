namespace OzComponent
{
    /// <summary>
    /// Static members of OzConnection.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(3413418105, 2789, 23364, 67, 60, 253, 25, 194, 247, 73, 37)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(OzComponent.OzConnection))]
    internal interface IOzConnectionStatic
    {
        /// <summary>
        /// Get OzConnection instance.
        /// </summary>
        /// <returns>OzConnection instance.</returns>
        OzConnection GetInstance();
    }
}
