/*
 * Carries filter, search, sort and paging criteria for a package listing. Every filter is optional
 * and is null unless the caller sets it. Pagination falls back to Pagination.DefaultPagination
 * when omitted.
 */
using MediatR;
using Mddso.Common.Models.Pagination;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackages
{
    public class GetPackagesQueryRequest : IRequest<GetPackagesQueryResponse>
    {
        public string? Name { get; init; }
        public string? Version { get; init; }
        public List<string>? Vulnerabilities { get; init; }
        public List<string>? LicenseRisks { get; init; }
        public string? Connection { get; init; }
        public string? Repository { get; init; }
        public string? Reference { get; init; }
        public string? ScanId { get; init; }
        public string? StepSha256 { get; init; }
        public string? Search { get; init; }
        /// <summary>
        /// Being nullable with an initializer, this is false when omitted and null only if a caller
        /// assigns null explicitly.
        /// </summary>
        public bool? StrictSearch { get; init; } = false;
        public string? Ecosystem { get; init; }
        public PackagesSortBy? SortBy { get; init; }
        public SortDirection? SortDir { get; init; }
        public Pagination Pagination { get; init; } = Pagination.DefaultPagination;
    }
}
