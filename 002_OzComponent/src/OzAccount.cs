/*
 * Plain data holder for a signed-in account's identity (id, names, email) and its upload counts,
 * with the current count and maximum limit stored as doubles.
 */
namespace OzComponent
{
    /// <summary>
    /// Oz Account Class Implementation.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(16777216u)]
    public sealed class OzAccount
    {
        public string AccountId { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public double CurrentUploadCount { get; set; }
        public double MaxUploadLimit { get; set; }
    }
}
