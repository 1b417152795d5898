namespace Jalridex.Mddso.Api.Models.Packages
{
    /// <summary>
    /// Represents the available sort options for package queries.
    /// </summary>
    public enum PackagesSortBy
    {
        /// <summary>
        /// Sort by impact.
        /// </summary>
        Impact = 0,

        /// <summary>
        /// Sort by vulnerability count.
        /// </summary>
        VulnerabilityCount = 1,

        /// <summary>
        /// Sort by name.
        /// </summary>
        Name = 2
    }
}
