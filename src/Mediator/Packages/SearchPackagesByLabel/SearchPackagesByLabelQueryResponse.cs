using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Packages.SearchPackagesByLabel
{
    /// <summary>
    /// Query response for searching packages by label
    /// </summary>
    public class SearchPackagesByLabelQueryResponse : HandlerResponse
    {
        /// <summary>
        /// List of packages that matched the search criteria
        /// </summary>
        public List<Package> Packages { get; init; }
    }
}
