using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Extensions;

/// <summary>
/// Verdicts and findings read from a scanning-engine result: vulnerabilities, licences, packages, and
/// whether the file holds malware or secrets or was blocked.
/// </summary>
public static class CoreScanResultRestExtensions
{
    /// <summary>
    /// Engine result codes (scan_results.scan_all_result_i) that mean a threat: infected, suspicious,
    /// skipped dirty.
    /// </summary>
    private static readonly HashSet<int> ThreatResultCodes = [1, 2, 8];

    private const string BlockedResult = "Blocked";

    /// <summary>
    /// The vulnerabilities of the file's own packages (source-code packages and every container step's
    /// packages), one per id (first one listed wins; ids compare ignoring case).
    /// </summary>
    public static IEnumerable<SbomVulnerability> GetCVEs(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var report = result.SbomInfo?.OverviewReport;
        if (report == null)
        {
            return [];
        }

        var fromPackages = (report.Packages ?? []).Where(p => p != null).SelectMany(p => p.Vulnerabilities ?? []);
        var fromSteps = (report.Steps ?? []).Where(s => s != null)
            .SelectMany(s => s.Packages ?? []).Where(p => p != null)
            .SelectMany(p => p.Vulnerabilities ?? []);
        return Distinct(fromPackages.Concat(fromSteps));
    }

    /// <summary>
    /// The vulnerabilities of the dependencies of the file's packages, one per id.
    /// </summary>
    public static IEnumerable<SbomVulnerability> GetDependencyCVEs(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var report = result.SbomInfo?.OverviewReport;
        if (report == null)
        {
            return [];
        }

        var dependencies = (report.Packages ?? []).Where(p => p != null).SelectMany(p => p.Dependencies ?? [])
            .Concat((report.Steps ?? []).Where(s => s != null).SelectMany(s => s.Packages ?? [])
                .Where(p => p != null).SelectMany(p => p.Dependencies ?? []));
        return Distinct(dependencies.Where(d => d != null).SelectMany(d => d.Vulnerabilities ?? []));
    }

    /// <summary>
    /// The licences of the file's packages, allowed and blocked, one per licence id. Always a new object
    /// with both lists set (empty when the result has no SBOM).
    /// </summary>
    public static Licenses GetLicenses(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var report = result.SbomInfo?.OverviewReport;
        var licenses = (report?.Packages ?? []).Where(p => p != null).Select(p => p.Licenses)
            .Concat((report?.Steps ?? []).Where(s => s != null).SelectMany(s => s.Packages ?? [])
                .Where(p => p != null).Select(p => p.Licenses))
            .OfType<Licenses>()
            .ToList();

        return new Licenses
        {
            Allowed = DistinctLicenses(licenses.SelectMany(l => l.Allowed ?? [])),
            Blocked = DistinctLicenses(licenses.SelectMany(l => l.Blocked ?? []))
        };
    }

    /// <summary>
    /// The file's source-code packages (container step packages are not included).
    /// </summary>
    public static IEnumerable<SourceCodePackage> GetPackages(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return (result.SbomInfo?.OverviewReport?.Packages ?? []).Where(p => p != null);
    }

    /// <summary>
    /// Number of the file's vulnerabilities (<see cref="GetCVEs"/>) per severity. When the result lists no
    /// package vulnerabilities, the SBOM verdict's counts are used, if any.
    /// </summary>
    public static VulnerabilityIssues GetVulnerabilityIssues(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var issues = new VulnerabilityIssues();
        var any = false;
        foreach (var vulnerability in result.GetCVEs())
        {
            any = true;
            switch (vulnerability.Severity)
            {
                case Severity.Critical:
                    issues.Critical++;
                    break;
                case Severity.High:
                    issues.High++;
                    break;
                case Severity.Medium:
                    issues.Medium++;
                    break;
                case Severity.Low:
                    issues.Low++;
                    break;
                default:
                    issues.Unknown++;
                    break;
            }
        }

        if (!any && result.SbomInfo?.FinalVerdict?.VulnerabilityCounts is { } counts)
        {
            issues.Critical = counts.Critical;
            issues.High = counts.High;
            issues.Medium = counts.Medium;
            issues.Low = counts.Low;
            issues.Unknown = counts.Unknown;
        }

        return issues;
    }

    /// <summary>
    /// True when the file's packages have at least one vulnerability.
    /// </summary>
    public static bool IsVulnerable(this CoreScanResultRest result) =>
        result.GetVulnerabilityIssues().Total > 0;

    /// <summary>
    /// True when the DLP engine found sensitive data (any hit) or the engine blocked the file for it.
    /// </summary>
    public static bool HasSecrets(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return (result.DlpInfo?.TotalHits() ?? 0) > 0
               || BlockedReasonContains(result, "Sensitive Data Found");
    }

    /// <summary>
    /// True when the multi-scanning verdict is a threat (infected, suspicious, skipped dirty) or the engine
    /// blocked the file as infected.
    /// </summary>
    public static bool IsMalware(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return result.ScanResults is { } scan && ThreatResultCodes.Contains(scan.ScanAllResultI)
               || BlockedReasonContains(result, "Infected");
    }

    /// <summary>
    /// True when the engine's workflow blocked the file (process_info.result "Blocked") or the SBOM verdict
    /// blocked it.
    /// </summary>
    public static bool IsBlocked(this CoreScanResultRest result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return string.Equals(result.ProcessInfo?.Result, BlockedResult, StringComparison.OrdinalIgnoreCase)
               || result.SbomInfo?.FinalVerdict?.Blocked == true;
    }

    private static bool BlockedReasonContains(CoreScanResultRest result, string token) =>
        result.ProcessInfo?.BlockedReason is { Length: > 0 } reason
        && reason.Contains(token, StringComparison.OrdinalIgnoreCase);

    private static List<SbomVulnerability> Distinct(IEnumerable<SbomVulnerability?> vulnerabilities) =>
        vulnerabilities
            .OfType<SbomVulnerability>()
            .Where(v => !string.IsNullOrEmpty(v.Id))
            .DistinctBy(v => v.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

    private static List<LicenseInfo> DistinctLicenses(IEnumerable<LicenseInfo?> licenses) =>
        licenses
            .OfType<LicenseInfo>()
            .Where(l => !string.IsNullOrEmpty(l.Id))
            .DistinctBy(l => l.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
}
