using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Models.Packages;

namespace Jalridex.Mddso.Api.Helpers.Packages;

/// <summary>
/// Calculates how important it is to follow the recommended version for a
/// package, based on the severity of its remaining vulnerabilities.
/// </summary>
/// <remarks>
/// Qualitative tiers, highest wins:
/// - High: any critical vulnerability.
/// - Medium: at least one high vulnerability, or 3 or more
///   medium/unknown vulnerabilities.
/// - Low: otherwise, at least one medium/unknown or low vulnerability.
/// - None: no counted vulnerabilities at all.
/// Only the package's own remaining vulnerability severities are considered
/// (already filtered by the caller); dependency impact is out of scope here.
/// </remarks>
public static class SecuritySuggestionImpactCalculator
{
    private const int MediumOrUnknownThreshold = 3;

    /// <summary>
    /// Computes the impact bucket for a package using its already-loaded
    /// vulnerability navigation property (no new database query).
    /// </summary>
    public static SecuritySuggestionImpact Calculate(Package package)
    {
        ArgumentNullException.ThrowIfNull(package);

        return Calculate(package.Vulnerabilities);
    }

    /// <summary>
    /// Computes the impact bucket for an in-memory list of remaining
    /// vulnerabilities.
    /// </summary>
    public static SecuritySuggestionImpact Calculate(IReadOnlyList<Cve> vulnerabilities)
    {
        if (vulnerabilities is null || vulnerabilities.Count == 0)
        {
            return SecuritySuggestionImpact.None;
        }

        // Critical short-circuits before counting, so the totals below never include critical
        // entries.
        if (vulnerabilities.Any(v => v.Severity == Severity.Critical))
        {
            return SecuritySuggestionImpact.High;
        }

        var highCount = 0;
        var mediumOrUnknownCount = 0;
        var lowCount = 0;

        foreach (var vulnerability in vulnerabilities)
        {
            switch (vulnerability.Severity)
            {
                case Severity.High:
                    highCount++;
                    break;
                case Severity.Medium:
                case Severity.Unknown:
                    mediumOrUnknownCount++;
                    break;
                case Severity.Low:
                    lowCount++;
                    break;
            }
        }

        // Example: two medium plus one unknown gives 3 and reaches Medium; two medium alone stays
        // Low.
        if (highCount >= 1 || mediumOrUnknownCount >= MediumOrUnknownThreshold)
        {
            return SecuritySuggestionImpact.Medium;
        }

        // Severities outside the four counted cases fall through the switch uncounted and can
        // yield None for a non-empty list.
        if (mediumOrUnknownCount > 0 || lowCount > 0)
        {
            return SecuritySuggestionImpact.Low;
        }

        return SecuritySuggestionImpact.None;
    }
}
