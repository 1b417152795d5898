using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Packages
{
    /// <summary>
    /// Data transfer object representing a page of packages queried from the datastore.
    /// This structure contains pagination metadata and the resulting <see cref="PackageDto"/> instances.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public sealed record PackagesPageDto
    {
        public int Page { get; init; }

        public int PageSize { get; init; }

        public int TotalCount { get; init; }

        /// <summary>
        /// Set by the sender rather than computed from the paging numbers.
        /// </summary>
        public bool HasMoreItems { get; init; }

        /// <summary>
        /// Defaults to an empty list, so a page created or deserialized without packages holds an
        /// empty list, not null.
        /// </summary>
        public IReadOnlyList<PackageDto> Packages { get; init; } = [];
    }
}
