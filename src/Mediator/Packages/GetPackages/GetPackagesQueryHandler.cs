/*
 * Lists packages for a query by narrowing them in two stages, then sorting and paging in memory.
 * Handle first checks the paging values. It then builds expression filters from the request, ANDs
 * them into one predicate for the repository, and runs the exact per-item filters on the list that
 * comes back. Finally it sorts that list and cuts out the requested page. The expression filters
 * only match name, version and ecosystem and require the relevant collections to be present and
 * non-empty, so they and the list filters must be kept in step when a request field is added. Any
 * exception is logged and turned into an InternalError response.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Helpers.Packages;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Models.Packages;
using System.Linq.Expressions;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackages
{
    public class GetPackagesQueryHandler : IRequestHandler<GetPackagesQueryRequest, GetPackagesQueryResponse>
    {
        private readonly IPackageRepository _packagesRepository;
        private readonly ILogger<GetPackagesQueryHandler> _logger;
        /// <summary>
        /// Upper bound on page size; larger requests are rejected rather than clamped, while
        /// smaller ones pass through unchanged.
        /// </summary>
        private const int MaxPageSize = 200;

        public GetPackagesQueryHandler(
            IPackageRepository packagesRepository,
            ILogger<GetPackagesQueryHandler> logger)
        {
            _packagesRepository = packagesRepository;
            _logger = logger;
        }

        /// <summary>
        /// Returns the paging error before any repository call. The total count and the page slice
        /// are taken only after every filter and the sort, so paging reflects the final ordering.
        /// </summary>
        public async Task<GetPackagesQueryResponse> Handle(GetPackagesQueryRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var paging = ResolvePaging(request);
                if (!paging.IsValid)
                {
                    return new GetPackagesQueryResponse
                    {
                        Result = paging.ErrorResult,
                        ResponseMessage = paging.ErrorMessage
                    };
                }

                // A missing SortBy becomes the enum's default value; ApplySort sends Impact and
                // any unmatched value to the impact ordering.
                var sortBy = request.SortBy.GetValueOrDefault();
                var sortAscending = ResolveSortDirection(request, sortBy);

                // Server filters are built and composed first, so the repository call already
                // excludes packages that could never pass the later list filters.
                var serverFilters = BuildServerFilters(request);
                var combinedFilter = ComposeFilters(serverFilters);

                var allPackages = await _packagesRepository.GetFilteredPackages(combinedFilter, cancellationToken);
                // Client filters run on the returned list and must come before the sort and count,
                // otherwise TotalCount would include rows the page never shows.
                allPackages = ApplyClientFilters(allPackages, request);
                allPackages = ApplySort(allPackages, sortBy, sortAscending);

                var totalCount = allPackages.Count;
                // Pages are 1-based: page 3 with size 10 skips 20 items and takes items 21 to 30;
                // a page past the end yields an empty list.
                var paged = allPackages
                    .Skip((paging.Page - 1) * paging.PageSize)
                    .Take(paging.PageSize)
                    .Select(PackageDto.FromEntity)
                    .ToList();

                // Packages carries the whole filtered and sorted list as entities, while
                // PackagesPage holds only the mapped slice. HasMoreItems example: page 2, size 10,
                // total 25 gives 20 < 25, true; page 3 gives 30 < 25, false.
                return new GetPackagesQueryResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    Packages = allPackages,
                    PackagesPage = new PackagesPageDto
                    {
                        Page = paging.Page,
                        PageSize = paging.PageSize,
                        TotalCount = totalCount,
                        HasMoreItems = paging.Page * paging.PageSize < totalCount,
                        Packages = paged
                    }
                };
            }
            catch (Exception ex)
            {
                // The request is logged with {@Request} so its filter values appear as structured
                // data in the log.
                _logger.LogError(ex, "Error while fetching packages with filters: {@Request}", request);
                return new GetPackagesQueryResponse
                {
                    Result = HandlerResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while fetching packages."
                };
            }
        }

        /// <summary>
        /// Joins the predicates into one lambda over a shared parameter by invoking each filter on
        /// it. For filters A and B the result is p =&gt; A(p) &amp;&amp; B(p). An empty list yields
        /// p =&gt; true, so the repository still receives a predicate.
        /// </summary>
        private static Expression<Func<Package, bool>> ComposeFilters(List<Expression<Func<Package, bool>>> serverFilters)
        {
            if (serverFilters.Count == 0)
                return p => true;

            var param = Expression.Parameter(typeof(Package), "p");
            Expression? combined = null;
            foreach (var filter in serverFilters)
            {
                var invoked = Expression.Invoke(filter, param);
                combined = combined == null ? invoked : Expression.AndAlso(combined, invoked);
            }
            // combined is non-null here because the list had at least one entry.
            return Expression.Lambda<Func<Package, bool>>(combined!, param);
        }

        /// <summary>
        /// A missing page defaults to 1 and a missing size to 10. A size above MaxPageSize produces
        /// an Error result with Page and PageSize set to zero, which Handle returns before using
        /// them. A page of 0 or below is raised to 1, so PageNumber -4 becomes page 1.
        /// </summary>
        private static PagingResult ResolvePaging(GetPackagesQueryRequest request)
        {
            var pagination = request.Pagination;
            var pageToUse = pagination.PageNumber ?? 1;
            var pageSizeToUse = pagination.PageSize ?? 10;

            if (pageSizeToUse > MaxPageSize)
                return new PagingResult(0, 0, HandlerResponse.ResultType.Error,
                    $"PageSize must not exceed {MaxPageSize}.");

            var pageToUseInt = pageToUse > 0 ? pageToUse : 1;
            return new PagingResult(pageToUseInt, pageSizeToUse, HandlerResponse.ResultType.Success, null);
        }

        /// <summary>
        /// An explicit SortDir wins. Without one, only a name sort defaults to ascending, so counts
        /// and impact list the highest first.
        /// </summary>
        private static bool ResolveSortDirection(GetPackagesQueryRequest request, PackagesSortBy sortBy)
        {
            return request.SortDir.HasValue
                ? request.SortDir.Value == SortDirection.Asc
                : sortBy == PackagesSortBy.Name;
        }

        private static List<Package> ApplySort(List<Package> packages, PackagesSortBy sortBy, bool sortAscending)
        {
            return sortBy switch
            {
                PackagesSortBy.VulnerabilityCount => SortByVulnCount(packages, sortAscending),
                PackagesSortBy.Name => SortByPackageName(packages, sortAscending),
                PackagesSortBy.Impact => SortByImpactTier(packages, sortAscending),
                _ => SortByImpactTier(packages, sortAscending)
            };
        }

        /// <summary>
        /// Orders by the integer value of the calculated impact. Ties are broken by vulnerability
        /// count descending in both directions, then by name and version ascending without regard
        /// to case. A null vulnerability list counts as zero.
        /// </summary>
        private static List<Package> SortByImpactTier(List<Package> packages, bool ascending)
        {
            return ascending
                ? packages
                    .OrderBy(p => (int)SecuritySuggestionImpactCalculator.Calculate(p))
                    .ThenByDescending(p => p.Vulnerabilities?.Count ?? 0)
                    .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase)
                    .ToList()
                : packages
                    .OrderByDescending(p => (int)SecuritySuggestionImpactCalculator.Calculate(p))
                    .ThenByDescending(p => p.Vulnerabilities?.Count ?? 0)
                    .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase)
                    .ToList();
        }

        /// <summary>
        /// The direction applies to the count only; equal counts keep name, then version, ascending
        /// and ignoring case.
        /// </summary>
        private static List<Package> SortByVulnCount(List<Package> packages, bool ascending)
        {
            return ascending
                ? packages.OrderBy(p => p.Vulnerabilities?.Count ?? 0).ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase).ToList()
                : packages.OrderByDescending(p => p.Vulnerabilities?.Count ?? 0).ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The version tie-break stays ascending even for a descending name sort, so same-named
        /// packages list their versions in the same order either way.
        /// </summary>
        private static List<Package> SortByPackageName(List<Package> packages, bool ascending)
        {
            return ascending
                ? packages.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase).ToList()
                : packages.OrderByDescending(p => p.Name, StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Version, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Each helper appends zero or more predicates. ComposeFilters ANDs them all, so the order
        /// of these calls doesn't change which packages match.
        /// </summary>
        private static List<Expression<Func<Package, bool>>> BuildServerFilters(GetPackagesQueryRequest request)
        {
            var filters = new List<Expression<Func<Package, bool>>>();
            AddSimpleTextFilters(filters, request);
            AddEcosystemFilter(filters, request);
            AddRepositoryPreFilters(filters, request);
            AddVulnerabilityPreFilters(filters, request);
            AddLicensePreFilters(filters, request);
            AddStepSha256PreFilter(filters, request);
            return filters;
        }

        /// <summary>
        /// Each filter reassigns packages, so a package must pass every supplied criterion. The
        /// search term is a case-insensitive substring match against the name, the version, any
        /// vulnerability id, or any repository's name or reference.
        /// </summary>
        private static List<Package> ApplyClientFilters(List<Package> packages, GetPackagesQueryRequest request)
        {
            if (!string.IsNullOrEmpty(request.Search))
            {
                var search = request.Search.ToLower();
                packages = packages.Where(p =>
                    p.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    p.Version.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    (p.Vulnerabilities != null && p.Vulnerabilities.Any(v => v.Id != null && v.Id.Contains(search, StringComparison.OrdinalIgnoreCase))) ||
                    (p.Repositories != null && p.Repositories.Any(r =>
                        r.Repository.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                        r.Reference.Contains(search, StringComparison.OrdinalIgnoreCase))
                    )).ToList();
            }

            // A package is kept when at least one repository entry lists the scan id; the server
            // filter only guarantees the repository list is non-empty.
            if (!string.IsNullOrEmpty(request.ScanId))
            {
                packages = packages.Where(p =>
                    p.Repositories != null &&
                    p.Repositories.Any(r => r.ScanIds.Contains(request.ScanId))
                ).ToList();
            }

            // At least one hash entry must equal the request value exactly, with case counting.
            if (!string.IsNullOrEmpty(request.StepSha256))
            {
                packages = packages.Where(p =>
                    p.Hashes != null &&
                    p.Hashes.Any(h => h.Sha256 == request.StepSha256)
                ).ToList();
            }

            packages = ApplyRepositoryClientFilters(packages, request);
            packages = ApplyVulnerabilityClientFilters(packages, request);
            packages = ApplyLicenseClientFilters(packages, request);

            return packages;
        }

        /// <summary>
        /// All supplied criteria must match the same repository entry. With Connection A and
        /// Repository R, a package having A on one entry and R on another is dropped. Empty
        /// criteria are ignored.
        /// </summary>
        private static List<Package> ApplyRepositoryClientFilters(List<Package> packages, GetPackagesQueryRequest request)
        {
            if (string.IsNullOrEmpty(request.Connection) && string.IsNullOrEmpty(request.Repository) && string.IsNullOrEmpty(request.Reference))
                return packages;

            return packages.Where(p =>
                p.Repositories != null &&
                p.Repositories.Any(r =>
                    (string.IsNullOrEmpty(request.Connection) || r.Connection == request.Connection) &&
                    (string.IsNullOrEmpty(request.Repository) || r.Repository == request.Repository) &&
                    (string.IsNullOrEmpty(request.Reference) || r.Reference == request.Reference)
                )
            ).ToList();
        }

        /// <summary>
        /// Keeps a package when any of its vulnerabilities has a severity whose enum name is in the
        /// request list. The names are compared as strings, so the list has to use the enum's
        /// spelling.
        /// </summary>
        private static List<Package> ApplyVulnerabilityClientFilters(List<Package> packages, GetPackagesQueryRequest request)
        {
            if (request.Vulnerabilities is not { Count: > 0 })
                return packages;

            return packages.Where(p =>
                p.Vulnerabilities != null &&
                p.Vulnerabilities.Any(v => request.Vulnerabilities.Contains(v.Severity.ToString()))
            ).ToList();
        }

        /// <summary>
        /// With only "Allowed", packages need allowed licenses and no blocked ones. With only
        /// "Blocked", any blocked license is enough, and with both values either kind is. A list
        /// holding neither value leaves the packages unchanged.
        /// </summary>
        private static List<Package> ApplyLicenseClientFilters(List<Package> packages, GetPackagesQueryRequest request)
        {
            if (request.LicenseRisks is not { Count: > 0 })
                return packages;

            var includesAllowed = request.LicenseRisks.Contains("Allowed");
            var includesBlocked = request.LicenseRisks.Contains("Blocked");

            return includesAllowed switch
            {
                true when !includesBlocked => packages
                    .Where(p => p.Licenses?.Allowed != null && p.Licenses.Allowed.Any() &&
                                (p.Licenses.Blocked == null || !p.Licenses.Blocked.Any()))
                    .ToList(),
                _ when includesBlocked
                       && !includesAllowed => packages
                    .Where(p => p.Licenses?.Blocked != null && p.Licenses.Blocked.Any())
                    .ToList(),
                true when includesBlocked => packages
                    .Where(p => p.Licenses != null && (
                        (p.Licenses.Allowed != null && p.Licenses.Allowed.Any()) ||
                        (p.Licenses.Blocked != null && p.Licenses.Blocked.Any()))
                    ).ToList(),
                _ => packages
            };
        }

        /// <summary>
        /// Matches the ecosystem by exact equality; a null or empty value adds nothing.
        /// </summary>
        private static void AddEcosystemFilter(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (string.IsNullOrEmpty(request.Ecosystem))
                return;

            filters.Add(p => p.Ecosystem == request.Ecosystem);
        }

        /// <summary>
        /// With StrictSearch the name must match exactly. Otherwise it is a case-insensitive
        /// containment match through EF.Functions.ILike, which Entity Framework translates for the
        /// database instead of running it in memory. A supplied version is matched exactly.
        /// </summary>
        private static void AddSimpleTextFilters(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (!string.IsNullOrEmpty(request.Name))
            {
                if (request.StrictSearch == true)
                {
                    filters.Add(p => p.Name == request.Name);
                }
                else
                {
                    // The input is escaped so its own % and _ are literal, then wrapped in %
                    // wildcards. Backslash is named as the escape character to match EscapeLike,
                    // so "a_b" becomes "%a\_b%".
                    var pattern = "%" + EscapeLike(request.Name) + "%";
                    filters.Add(p => EF.Functions.ILike(p.Name, pattern, "\\"));
                }
            }

            if (!string.IsNullOrEmpty(request.Version))
                filters.Add(p => p.Version == request.Version);
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added for % and _ are not escaped again:
        /// "50%\" becomes "50\%\\".
        /// </summary>
        private static string EscapeLike(string value) =>
            value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

        /// <summary>
        /// Any repository-related field, scan id or step hash limits the query to packages with at
        /// least one repository entry. The exact matching happens later in ApplyClientFilters and
        /// ApplyRepositoryClientFilters.
        /// </summary>
        private static void AddRepositoryPreFilters(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (!string.IsNullOrEmpty(request.Connection) || !string.IsNullOrEmpty(request.Repository) ||
                !string.IsNullOrEmpty(request.Reference) || !string.IsNullOrEmpty(request.ScanId) ||
                !string.IsNullOrEmpty(request.StepSha256))
            {
                filters.Add(p => p.Repositories != null && p.Repositories.Count > 0);
            }
        }

        /// <summary>
        /// Only packages with at least one vulnerability can pass the severity filter, so the
        /// others are excluded on the server.
        /// </summary>
        private static void AddVulnerabilityPreFilters(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (request.Vulnerabilities is { Count: > 0 })
                filters.Add(p => p.Vulnerabilities != null && p.Vulnerabilities.Count > 0);
        }

        /// <summary>
        /// Every license-risk case in ApplyLicenseClientFilters needs a license object, so packages
        /// without one are dropped early. A list holding neither known value still drops them.
        /// </summary>
        private static void AddLicensePreFilters(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (request.LicenseRisks is { Count: > 0 })
                filters.Add(p => p.Licenses != null);
        }

        /// <summary>
        /// Packages without hashes cannot pass the exact hash check in ApplyClientFilters.
        /// </summary>
        private static void AddStepSha256PreFilter(List<Expression<Func<Package, bool>>> filters, GetPackagesQueryRequest request)
        {
            if (string.IsNullOrEmpty(request.StepSha256))
                return;

            filters.Add(p => p.Hashes != null && p.Hashes.Count > 0);
        }

        /// <summary>
        /// ErrorResult carries Success for a usable page, and IsValid is true only then;
        /// ErrorMessage is null in that case.
        /// </summary>
        private sealed record PagingResult(
            int Page,
            int PageSize,
            HandlerResponse.ResultType ErrorResult,
            string ErrorMessage)
        {
            public bool IsValid => ErrorResult == HandlerResponse.ResultType.Success;
        }
    }
}
