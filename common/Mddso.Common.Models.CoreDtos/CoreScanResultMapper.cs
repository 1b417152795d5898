/*
 * Flattens one engine scan result into its API summary. The file's identity and verdicts are
 * copied from the optional sections, and vulnerability counts and licences come from extension
 * methods on the result. The package count adds the overview report's own packages to those of
 * each step.
 */
using Mddso.Common.Extensions;

namespace Mddso.Common.Models.CoreDtos;

/// <summary>
/// Converts engine results to their API summaries.
/// </summary>
public static class CoreScanResultMapper
{
    public static CoreScanResultRestDto ToDto(CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var issues = result.GetVulnerabilityIssues();
        var licenses = result.GetLicenses();
        // The report may be null, and PackageCount is then 0. For example, 3 top-level packages
        // and steps with 2, null and 4 packages give 3 + 6 = 9.
        var report = result.SbomInfo?.OverviewReport;

        // Severity is the first nonzero count from Critical down to Unknown. For example, Critical
        // 0, High 2, Low 5 give High, and all zero give null. FileType falls back to the extension
        // when there is no description.
        return new CoreScanResultRestDto
        {
            DataId = result.DataId,
            FileName = result.FileInfo?.DisplayName,
            Sha256 = result.FileInfo?.Sha256,
            FileSize = result.FileInfo?.FileSize,
            FileType = result.FileInfo?.FileTypeDescription ?? result.FileInfo?.FileTypeExtension,
            ScanResult = result.ScanResults?.ScanAllResultI,
            ScanResultText = result.ScanResults?.ScanAllResultA,
            ProcessResult = result.ProcessInfo?.Result,
            BlockedReason = result.ProcessInfo?.BlockedReason,
            IsMalware = result.IsMalware(),
            HasSecrets = result.HasSecrets(),
            IsBlocked = result.IsBlocked(),
            IsVulnerable = issues.Total > 0,
            VulnerabilityIssues = new VulnerabilityIssuesDto
            {
                Critical = issues.Critical,
                High = issues.High,
                Medium = issues.Medium,
                Low = issues.Low,
                Unknown = issues.Unknown
            },
            Severity = issues switch
            {
                { Critical: > 0 } => SeverityDto.Critical,
                { High: > 0 } => SeverityDto.High,
                { Medium: > 0 } => SeverityDto.Medium,
                { Low: > 0 } => SeverityDto.Low,
                { Unknown: > 0 } => SeverityDto.Unknown,
                _ => null
            },
            AllowedLicenses = (licenses.Allowed ?? []).Select(l => l.Id!).ToList(),
            BlockedLicenses = (licenses.Blocked ?? []).Select(l => l.Id!).ToList(),
            PackageCount = (report?.Packages?.Count ?? 0)
                           + (report?.Steps?.Sum(s => s?.Packages?.Count ?? 0) ?? 0)
        };
    }
}
