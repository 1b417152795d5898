/*
 * Answers a scan query by loading scans with their statistics, filtering them in memory, attaching
 * each scan's workflow and returning result DTOs sorted newest first. Handle first turns the
 * request's ScanProperties into a filter expression for the repository. It then queries either the
 * latest scan per repository or all matching scans, and narrows the list by license risk, secrets,
 * threats and vulnerability severity. Surviving scans are matched against a workflow lookup table
 * built once per call. Either filter stage ending empty returns NotFound, and any exception is
 * logged and returned as InternalError.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using System.Linq.Expressions;
using Jalridex.Mddso.Api.Dtos.Scan;
using Mddso.Common.Constants;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScans;

public sealed class GetScansQueryHandler : IRequestHandler<GetScansQueryRequest, GetScansQueryResponse>
{
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IWorkflowRepository _workflowRepository;
    private readonly ILogger<GetScansQueryHandler> _logger; // Using injected logger

    public GetScansQueryHandler(
        IScanAdvancedRepository scanAdvancedRepository,
        IWorkflowRepository workflowRepository,
        ILogger<GetScansQueryHandler> logger)
    {
        _scanAdvancedRepository = scanAdvancedRepository;
        _workflowRepository = workflowRepository;
        _logger = logger;
    }

    /// <summary>
    /// Steps run in a fixed order: repository query, local filtering, one workflow fetch, DTO
    /// mapping, then sorting, so the workflows are loaded only when at least one scan survives
    /// filtering.
    /// </summary>
    public async Task<GetScansQueryResponse> Handle(
        GetScansQueryRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Build filters from ScanPropertiesDto.
            Expression<Func<ScanCompositeProjectionSql, bool>>? filters =
                ScanFilterBuilder.BuildScanFilters(request.ScanProperties);

            List<ScanCompositeBase.ScanCompositeWithStatistics> scans;
            // Only an explicit Latest of true selects the latest-scan query; a null ScanProperties
            // or a false Latest uses the general custom-filter query with the same expression.
            if (request.ScanProperties is { Latest: true })
            {
                scans = await _scanAdvancedRepository.GetLatestScanForRepositoryWithStatistics(filters, cancellationToken);
            }
            else
            {
                scans = await _scanAdvancedRepository.GetScansByCustomFiltersWithStatistics(filters, cancellationToken);
            }

            // The two NotFound replies carry different messages, so a caller can tell whether the
            // repository returned nothing or only the in-memory filters removed every scan.
            if (scans.Count == 0)
            {
                return new GetScansQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "No scans found matching the specified criteria.",
                    ScanResults = Array.Empty<ScanResultDto>()
                };
            }

            var filteredScans = FilterScansByFileData(scans, request.ScanProperties);
            var filteredScansList = filteredScans.ToList();

            if (filteredScansList.Count == 0)
            {
                return new GetScansQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "No scans matched the file-based criteria.",
                    ScanResults = Array.Empty<ScanResultDto>()
                };
            }

            // ToDictionary throws on duplicate workflow Ids, and that exception ends up in the
            // catch below as an InternalError response.
            var workflows = await _workflowRepository.GetAll(false, cancellationToken);
            var workflowsById = workflows.ToDictionary(w => w.Id, w => w);

            var scanResults = BuildScanResultDtos(filteredScansList, workflowsById, _logger);

            // Sorting happens after mapping because scans dropped during mapping are already gone,
            // and descending ScannedOn puts the newest scan first.
            var finalResults = scanResults
                .OrderByDescending(r => r.ScanInformation.ScannedOn)
                .ToList();

            return new GetScansQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "All operations successful",
                ScanResults = finalResults
            };
        }
        catch (Exception ex)
        {
            // Swallowing the exception here means callers always get a response object;
            // ScanResults is left null on this path.
            _logger.LogError(ex, "Error while fetching scans.");
            return new GetScansQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while fetching scans."
            };
        }
    }

    /// <summary>
    /// Applies local filtering on the scan composites such as license risk,
    /// secrets, threats, and vulnerabilities.
    /// </summary>
    /// <param name="scans">The list of scan composites.</param>
    /// <param name="props">Filtering properties.</param>
    /// <returns>Enumerable of filtered scans.</returns>
    private static List<ScanCompositeBase.ScanCompositeWithStatistics> FilterScansByFileData(
        IEnumerable<ScanCompositeBase.ScanCompositeWithStatistics> scans,
        ScanPropertiesDto? props)
    {
        // Scans keep their repository order; only those passing IsScanValid are copied.
        var results = new List<ScanCompositeBase.ScanCompositeWithStatistics>();
        foreach (var scan in scans)
        {
            if (IsScanValid(scan, props))
            {
                results.Add(scan);
            }
        }
        return results;
    }

    /// <summary>
    /// Determines if a single scan passes the filter criteria.
    /// </summary>
    /// <param name="scan">The scan record.</param>
    /// <param name="props">Filtering properties.</param>
    /// <returns>True if the scan passes all filters.</returns>
    private static bool IsScanValid(ScanCompositeBase.ScanCompositeWithStatistics scan, ScanPropertiesDto? props)
    {
        // When Statistics is null, every lifted comparison below yields false, so the scan counts
        // as having no licenses, secrets or malware.
        var stats = scan.Statistics;

        var hasAllowed = stats?.AllowedLicenses?.Count > 0;
        var hasBlocked = stats?.BlockedLicenses?.Count > 0;
        var hasSecrets = stats?.FilesWithSecrets > 0;
        var hasMalware = stats?.InfectedFiles > 0;

        var includeAllowed = props?.LicenseRisks?.Contains("Allowed") == true;
        var includeBlocked = props?.LicenseRisks?.Contains("Blocked") == true;

        // No license risk requested means no constraint. "Allowed" alone needs allowed licenses
        // and no blocked ones. Any request that includes "Blocked" needs at least one blocked
        // license, so asking for both behaves like "Blocked" alone.
        var licenseRiskConditionMatches =
            (!includeAllowed && !includeBlocked) ||
            (includeAllowed && !includeBlocked && hasAllowed && !hasBlocked) ||
            (includeBlocked && hasBlocked);

        // A null or false flag means no constraint; true requires at least one file with secrets,
        // or for threats at least one infected file.
        var secretsMatch = !(props?.Secrets ?? false) || hasSecrets;
        var threatsMatch = !(props?.Threats ?? false) || hasMalware;
        // A null or empty severity array passes every scan; otherwise at least one requested
        // severity must have a non-zero count.
        var vulnerabilitiesMatch = props?.Vulnerabilities is not { Length: > 0 } || MatchesVulnerabilities(stats, props.Vulnerabilities);

        return secretsMatch && threatsMatch && vulnerabilitiesMatch && licenseRiskConditionMatches;
    }

    /// <summary>
    /// Checks if the scan's statistics include any of the requested vulnerability severities.
    /// </summary>
    /// <param name="scanStatistics">Aggregated scan statistics.</param>
    /// <param name="requestedSeverities">Array of requested vulnerability types.</param>
    /// <returns>True if at least one vulnerability count is greater than zero.</returns>
    private static bool MatchesVulnerabilities(ScanStatistics? scanStatistics,
        global::Mddso.Common.Models.VulnerabilityType[] requestedSeverities)
    {
        // Missing statistics count as zero, so a scan without statistics never matches a
        // vulnerability filter.
        var severityCounts = new Dictionary<global::Mddso.Common.Models.VulnerabilityType, int>
        {
            { global::Mddso.Common.Models.VulnerabilityType.Critical, scanStatistics?.Critical ?? 0 },
            { global::Mddso.Common.Models.VulnerabilityType.High, scanStatistics?.High ?? 0 },
            { global::Mddso.Common.Models.VulnerabilityType.Medium, scanStatistics?.Medium ?? 0 },
            { global::Mddso.Common.Models.VulnerabilityType.Low, scanStatistics?.Low ?? 0 },
            { global::Mddso.Common.Models.VulnerabilityType.Unknown, scanStatistics?.Unknown ?? 0 }
        };

        foreach (var severity in requestedSeverities)
        {
            // A requested severity with no entry in the table is skipped, and the first severity
            // with a positive count ends the search.
            if (severityCounts.TryGetValue(severity, out var count) && count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps scan composites to DTOs while including package information and workflow details.
    /// </summary>
    /// <param name="scans">Filtered scans.</param>
    /// <param name="workflowsById">Dictionary of workflows keyed by workflow ID.</param>
    /// <returns>List of scan result DTOs.</returns>
    private static List<ScanResultDto> BuildScanResultDtos(
        IEnumerable<ScanCompositeBase.ScanCompositeWithStatistics> scans,
        Dictionary<string, Workflow> workflowsById,
        ILogger<GetScansQueryHandler> logger)
    {
        var scanList = scans.ToList();
        var scanResults = scanList
            .Select(scan =>
            {
                // A scan with no ext props or no workflow id is logged and dropped instead of
                // failing the whole request.
                var workflowId = scan.ScanExtProps?.WorkflowId;
                if (workflowId is null)
                {
                    logger.LogWarning("Invalid scan record found, ID: {ScanId}",
                        scan?.Id ?? "Invalid ScanId");
                    return null;
                }

                // An unknown workflow id drops the scan, except the default workflow id, which
                // gets a workflow built on the spot when none is stored.
                if (!workflowsById.TryGetValue(workflowId, out var workflow))
                {
                    if (workflowId != WorkflowConstants.DefaultWorkflowId)
                    {
                        logger.LogWarning("Workflow {WorkflowId} not found for scan {ScanId}",
                            workflowId, scan.Id);
                        return null;
                    }

                    workflow = Workflow.CreateDefaultWorkflow("");
                }

                // A null repositoryIdOverride leaves the repository id to the helper's own
                // handling of the scan.
                var dto = ScanBuildHelper.BuildScanResultDto(
                    scan: scan,
                    workflow: workflow,
                    statistics: scan.Statistics,
                    repositoryIdOverride: null);

                // Missing package counts are reported as 0, including when a scan has no
                // statistics at all.
                var packageInformation = new PackageInformation
                {
                    TotalPackages = scan.Statistics?.TotalPackages ?? 0,
                    VulnerablePackages = scan.Statistics?.PackagesWithVulnerabilities ?? 0
                };

                // This assignment replaces any package information the helper may already have set
                // on the DTO.
                dto.ScanInformation.Package = packageInformation;

                return dto;
            })
            .Where(dto => dto != null)
            .Select(dto => dto!)
            .ToList();

        return scanResults;
    }
}
