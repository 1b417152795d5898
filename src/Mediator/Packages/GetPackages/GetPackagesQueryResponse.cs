/*
 * Listing result with raw entities hidden from JSON and a page DTO that defaults to empty.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Dtos.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackages
{
    public class GetPackagesQueryResponse : HandlerResponse
    {
        /// <summary>
        /// System.Text.Json skips this list when serializing, so only PackagesPage is emitted.
        /// </summary>
        [JsonIgnore]
        public List<Package>? Packages { get; init; }

        public PackagesPageDto PackagesPage { get; init; } = new();
    }
}
