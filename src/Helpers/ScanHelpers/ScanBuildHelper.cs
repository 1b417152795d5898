/*
 * Turns a scan composite, its workflow and its computed statistics into a single ScanResultDto.
 * BuildScanResultDto reads repository details from the scan's extended properties, copies counts
 * from the statistics, and uses zero when a count is absent. The private string helpers put "N/A"
 * in place of repository values that are missing or blank. An unparsable protocol type or a
 * missing workflow throws ScanControllerException, and no DTO is returned.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

internal static class ScanBuildHelper
{
    /// <summary>
    /// repositoryIdOverride, when given, replaces the repository ID taken from the scan's extended
    /// properties.
    /// </summary>
    public static ScanResultDto BuildScanResultDto(
        ScanCompositeBase.ScanComposite scan,
        Workflow? workflow,
        ScanStatistics statistics,
        string? repositoryIdOverride = null)
    {
        // The parse ignores case. A null or unrecognised ProtocolType, including the case where
        // ScanExtProps itself is null, makes TryParse return false, so the method throws.
        if (!Enum.TryParse(scan.ScanExtProps?.ProtocolType, true, out ProtocolType protocolType))
            throw new ScanControllerException($"Failed to parse ProtocolType from additional properties: {scan.ScanExtProps?.ProtocolType}");


        // The first non-null value wins: with an override of "r1", "r1" is used even if
        // ScanExtProps holds an ID. An empty string is not null, so unlike RepositoryName it is
        // kept rather than replaced by "N/A".
        var repositoryId = repositoryIdOverride ?? scan.ScanExtProps?.RepositoryId ?? "N/A";
        var repositoryName = scan.ScanExtProps?.RepositoryName ?? "N/A";

        // Malware and Secret are true whenever their counts are nonzero. A null workflow throws
        // inside this initializer before Name, Deleted or Remediations are read. ScanProgress and
        // UploadProgress are always 0, and a null StopTime becomes its type's default value.
        var dto = new ScanResultDto
        {
            ScanId = scan.Id,
            Repository = new RepositoryDetails
            {
                ConnectionId = GetNonEmptyOrDefault(scan.StorageId),
                ConnectionName = GetFirstNonEmptyOrDefault(scan.ScanExtProps?.ServiceName, scan.ScanExtProps?.Connection),
                ProtocolType = protocolType,
                RepositoryId = repositoryId,
                RepositoryName = GetNonEmptyOrDefault(repositoryName),
                RepositoryReference = scan.ScanExtProps?.RepositoryReference ?? "N/A",
                RepositoryMetadata = GetFirstNonEmptyOrNull(scan.ScanExtProps?.Organization, scan.ScanExtProps?.Connection, scan.ScanExtProps?.PackageType)
            },
            ScanInformation = new ScanInformation
            {
                Malware = statistics.InfectedFiles != 0,
                Secret = statistics.FilesWithSecrets != 0,
                VulnerabilityIssues = new VulnerabilityIssues
                {
                    Critical = statistics.Critical,
                    High = statistics.High,
                    Medium = statistics.Medium,
                    Low = statistics.Low,
                    Unknown = statistics.Unknown
                },
                Licenses = new LicenseInformation
                {
                    BlockedLicensesCount = statistics.BlockedLicenses?.Count ?? 0,
                    Allowed = statistics.AllowedLicenses?.Select(LicenseInfoDto.FromModel) ?? [],
                    Blocked = statistics.BlockedLicenses?.Select(LicenseInfoDto.FromModel) ?? []
                },
                Workflow = new WorkflowInformation
                {
                    WorkflowId = workflow?.Id ??
                                throw new ScanControllerException(
                                    $"Could not find valid workflow ID for scan with id: {scan.Id}"),
                    WorkflowName = workflow.Name,
                    WorkflowIsDeleted = workflow.Deleted,
                    Remediations = workflow.Remediations.Select(r => r.ToRemediationDto())
                },
                Package = new PackageInformation
                {
                    TotalPackages = statistics.TotalPackages ?? 0,
                    VulnerablePackages = statistics.PackagesWithVulnerabilities ?? 0
                },
                RiskScore = statistics.RiskScore ?? 0,
                RiskBreakdown = statistics.RiskBreakdown is not null
                    ? RiskBreakdownDto.FromModel(statistics.RiskBreakdown)
                    : null,
                ScannedOn = scan.StartTime,
                StopTime = scan.StopTime ?? default,
                TriggerEvent = ScanInformation.ScanTypeToTriggerEvent[scan.ScanType],
                Errors = scan.Errors
            },
            ScanStatus = new ScanStatus
            {
                ScanningState = scan.ScanningState.ToString(),
                ScanProgress = 0,
                UploadProgress = 0
            },
            Metadata = scan.ScanExtProps?.Metadata
        };

        return dto;
    }

    /// <summary>
    /// Skips null, empty and whitespace-only entries and returns the first remaining one as is. It
    /// returns null when every entry is blank or none are passed.
    /// </summary>
    private static string? GetFirstNonEmptyOrNull(params string?[] options)
    {
        foreach (var option in options)
        {
            if (!string.IsNullOrWhiteSpace(option))
                return option;
        }

        return null;
    }

    /// <summary>
    /// The first option wins unless it is blank. For example, ("", "conn") gives "conn", and (" ",
    /// null) falls through to "N/A".
    /// </summary>
    private static string GetFirstNonEmptyOrDefault(string? firstOption, string? secondOption,
        string defaultValue = "N/A")
    {
        return string.IsNullOrWhiteSpace(firstOption) ? GetNonEmptyOrDefault(secondOption, defaultValue) : firstOption;
    }

    /// <summary>
    /// Whitespace-only input counts as empty, so "  " yields the default, while non-blank input is
    /// returned unchanged and not trimmed.
    /// </summary>
    private static string GetNonEmptyOrDefault(string? option, string defaultValue = "N/A")
    {
        return string.IsNullOrWhiteSpace(option) ? defaultValue : option;
    }
}
