using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.SearchPackagesByLabel
{
    /// <summary>
    /// Request model for searching packages by label
    /// </summary>
    public class SearchPackagesByLabelQueryRequest : IRequest<SearchPackagesByLabelQueryResponse>
    {
        /// <summary>
        /// Label key (case-insensitive exact match)
        /// </summary>
        public required string Key { get; init; }

        /// <summary>
        /// Optional label value to match along with the key
        /// </summary>
        public string? Value { get; init; }
    }
}
