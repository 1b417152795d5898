using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Scans.GetScans;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
///     Helper class to fetch and filter scan results for repositories or storages using common logic.
/// </summary>
public class ScanResultHelper : IScanResultHelper
{
    private readonly IScanStatisticsRepository _scanStatisticsRepository;
    private readonly ILogger<ScanResultHelper> _logger;
    private readonly IWorkflowRepository _workflowRepository;

    /// <summary>
    ///     Creates a new instance of the <see cref="ScanResultHelper" /> class.
    /// </summary>
    /// <param name="scanStatisticsRepository">Repository for scan statistics.</param>
    /// <param name="logger">Logger for diagnostic output.</param>
    /// <param name="workflowRepository">Repository for workflow data.</param>
    public ScanResultHelper(
        IScanStatisticsRepository scanStatisticsRepository,
        ILogger<ScanResultHelper> logger,
        IWorkflowRepository workflowRepository
    )
    {
        _scanStatisticsRepository = scanStatisticsRepository;
        _logger = logger;
        _workflowRepository = workflowRepository;
    }

    /// <inheritdoc />
    public IEnumerable<ScanResultDto> GetLatestScans(
        IEnumerable<ScanResultDto> scanStack,
        ScanPropertiesDto? scanProperties
    )
    {
        // Keeps one scan per repository name, workflow and reference: ordering by ScannedOn
        // descending makes the newest scan win, and ties keep the first in input order. The query
        // is deferred, so nothing runs until the caller enumerates it.
        IEnumerable<ScanResultDto> filtered = scanStack
            .GroupBy(s => new
            {
                s.Repository.RepositoryName,
                s.ScanInformation.Workflow.WorkflowId,
                s.Repository.RepositoryReference
            })
            .Select(g => g
                .OrderByDescending(s => s.ScanInformation.ScannedOn)
                .First()
            );

        // Apply filters if provided
        if (scanProperties == null)
        {
            // With no properties, only the newest-per-group reduction applies and no filter is
            // used.
            return filtered;
        }

        // Matching is on workflow name, not ID, and is an exact, case-sensitive string comparison.
        if (!string.IsNullOrEmpty(scanProperties.Workflow))
        {
            filtered = filtered
                .Where(scan => scan.ScanInformation.Workflow.WorkflowName == scanProperties.Workflow);
        }

        // An empty severity array applies no severity filter at all; it does not filter out every
        // scan.
        if (scanProperties.Vulnerabilities is { Length: > 0 })
        {
            filtered = FilterByVulnerabilities(filtered, scanProperties.Vulnerabilities);
        }

        // Always applied because it handles null flags itself: with neither flag set to true, the
        // scans pass through unchanged.
        filtered = FilterBySecretsAndThreats(filtered, scanProperties.Secrets, scanProperties.Threats);

        return filtered;
    }

    /// <summary>
    /// A scan is kept when any selected severity has a count above zero (OR across severities).
    /// Severities that are not selected are ignored, even if their counts are above zero.
    /// </summary>
    private static IEnumerable<ScanResultDto> FilterByVulnerabilities(
        IEnumerable<ScanResultDto> scans, IEnumerable<VulnerabilityType> vulnerabilities
    )
    {
        List<VulnerabilityType> vulnerabilitiesList = vulnerabilities.ToList();

        bool includeCritical = vulnerabilitiesList.Contains(VulnerabilityType.Critical);
        bool includeHigh = vulnerabilitiesList.Contains(VulnerabilityType.High);
        bool includeMedium = vulnerabilitiesList.Contains(VulnerabilityType.Medium);
        bool includeLow = vulnerabilitiesList.Contains(VulnerabilityType.Low);
        bool includeUnknown = vulnerabilitiesList.Contains(VulnerabilityType.Unknown);

        // Example: with Critical and Low selected, a scan with only High = 3 is dropped, and one
        // with Low = 1 is kept.
        return scans.Where(s =>
            (includeCritical && s.ScanInformation.VulnerabilityIssues.Critical > 0) ||
            (includeHigh && s.ScanInformation.VulnerabilityIssues.High > 0) ||
            (includeMedium && s.ScanInformation.VulnerabilityIssues.Medium > 0) ||
            (includeLow && s.ScanInformation.VulnerabilityIssues.Low > 0) ||
            (includeUnknown && s.ScanInformation.VulnerabilityIssues.Unknown > 0)
        );
    }

    /// <summary>
    /// Only an explicit true counts; null and false both mean no filtering on that flag. When both
    /// flags are true, a scan must have both a secret and malware, not either one.
    /// </summary>
    private static IEnumerable<ScanResultDto> FilterBySecretsAndThreats(
        IEnumerable<ScanResultDto> scans, bool? secrets, bool? threats
    )
    {
        if (secrets is true)
        {
            return threats is true
                ? scans.Where(s => s.ScanInformation is { Secret: true, Malware: true })
                : scans.Where(s => s.ScanInformation.Secret);
        }

        return threats is true
            ? scans.Where(s => s.ScanInformation.Malware)
            : scans;
    }

    /// <summary>
    ///     Retrieves scan results for a specific storage.
    /// </summary>
    /// <param name="storage">The storage information.</param>
    /// <param name="scansReport">The scans to build results for.</param>
    /// <param name="cancellationToken">Cancellation token for async requests.</param>
    /// <returns>Response containing scan results or error information.</returns>
    public async Task<GetScansQueryResponse> GetStorageScanResults(NewStorage storage,
        IEnumerable<ScanCompositeBase.ScanComposite> scansReport, CancellationToken cancellationToken
    )
    {
        // Checked once before the loop; after that, cancellation only reaches the awaited
        // repository calls.
        cancellationToken.ThrowIfCancellationRequested();

        List<ScanResultDto> resultsPerStorage = [];
        foreach (ScanCompositeBase.ScanComposite? scanReport in scansReport)
        {
            // Null entries in the sequence are skipped instead of failing the whole request.
            if (scanReport == null)
            {
                continue;
            }

            // A single missing workflow fails the whole response with NotFound, and any results
            // built so far are discarded.
            // The built-in default workflow has no stored row; its scans get the synthesized one.
            Workflow? workflow = await _workflowRepository.GetById(scanReport.ScanExtProps.WorkflowId,
                cancellationToken) ?? (scanReport.ScanExtProps.WorkflowId == global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId
                    ? Workflow.CreateDefaultWorkflow()
                    : null);

            if (workflow == null)
            {
                // This logs scanReport.WorkflowId, while the lookup and the response message use
                // ScanExtProps.WorkflowId.
                _logger.LogError("Workflow with ID {Id} not found, possibly deleted.",
                    scanReport.WorkflowId);

                return new GetScansQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Workflow {scanReport.ScanExtProps.WorkflowId} not found or deleted.",
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
                };
            }

            ScanStatistics? scanStatistics = await _scanStatisticsRepository.GetById(scanReport.Id, cancellationToken);
            // Missing statistics fall back to ScanStatistics.Default so a result is still built
            // for the scan.
            scanStatistics ??= ScanStatistics.Default;

            ScanResultDto scanResult = ScanBuildHelper.BuildScanResultDto(scanReport, workflow, scanStatistics, null);

            // Map storage info manually because of how we are handling the scan result.
            // ScanResult is reused for repositories and storages, so we need to fill in the storage info separately.
            scanResult.Repository.ConnectionId = storage.Id;
            scanResult.Repository.ConnectionName = storage.Name;
            scanResult.Repository.ProtocolType = storage.StorageType.ProtocolType;

            resultsPerStorage.Add(scanResult);
        }

        return new GetScansQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "All operations successful",
            ScanResults = resultsPerStorage
        };
    }
}
