using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Packages;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Extensions;

/// <summary>
/// Summaries over lists of vulnerabilities.
/// </summary>
public static class CveDtoExtensions
{
    /// <summary>
    /// Counts the vulnerabilities per severity. A vulnerability listed more than once (same Id)
    /// counts once, as CveDto equality is by Id.
    /// </summary>
    public static VulnerabilityCountsDto GetVulnerabilityCounts(this IEnumerable<CveDto> cves)
    {
        var distinct = cves.Distinct().ToList();
        return new VulnerabilityCountsDto
        {
            Critical = distinct.Count(c => c.Severity == Severity.Critical),
            High = distinct.Count(c => c.Severity == Severity.High),
            Medium = distinct.Count(c => c.Severity == Severity.Medium),
            Low = distinct.Count(c => c.Severity == Severity.Low),
            Unknown = distinct.Count(c => c.Severity == Severity.Unknown)
        };
    }
}
