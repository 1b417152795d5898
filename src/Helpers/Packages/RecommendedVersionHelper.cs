using Jalridex.Mddso.Api.Dtos.Packages;

namespace Jalridex.Mddso.Api.Helpers.Packages;

/// <summary>
/// Pure calculator of the backend-recommended upgrade version for a portfolio
/// package. Lives in a static helper (rather than memoizer/service) so it can
/// be unit tested with plain value data — no entity, context, or mocking.
/// </summary>
/// <remarks>
/// Policy:
/// 1. Candidates are the advisory fix versions that are higher than the current version.
/// 2. A candidate qualifies only when it resolves EVERY fixable vulnerability in the
///    package's current vulnerability set.
/// 3. Among qualifying candidates, the highest one within the current major wins;
///    if none shares the current major, the highest qualifying candidate overall.
/// Since only higher versions are candidates, the result never downgrades.
/// </remarks>
public static class RecommendedVersionHelper
{
    private const string NotAvailable = "N/A";

    /// <summary>
    /// Computes the recommended fix version.
    /// </summary>
    /// <param name="currentVersion">The version the application pins today.</param>
    /// <param name="vulnerabilities">
    /// The package's current (unresolved) vulnerability set, carrying the
    /// advisory fix versions. Pass null or empty when there is nothing to follow.
    /// </param>
    /// <returns>
    /// The recommended version, or <see cref="NotAvailable"/> when no vulnerability
    /// set is supplied or no reported candidate lifts every fixable vulnerability
    /// (manual research / suppression required).
    /// </returns>
    public static string Compute(string currentVersion, IEnumerable<CveDto> vulnerabilities)
    {
        var vulnSet = vulnerabilities?.ToList() ?? [];
        if (vulnSet.Count == 0)
        {
            // Nothing to resolve — no recommendation to give.
            return NotAvailable;
        }

        // Candidates are trimmed and deduplicated by exact text, so "1.2.0" and "1.2" both stay
        // even though they compare equal; either can win the final pick.
        var reported = vulnSet
            .Where(v => v.FixedVersions is not null)
            .SelectMany(v => v.FixedVersions!)
            .Where(version => !string.IsNullOrWhiteSpace(version))
            .Select(version => version.Trim())
            .Where(version => VersionComparer.Compare(version, currentVersion) > 0)
            .Distinct()
            .ToList();

        // Every reported fix is at or below the current version, so there is nothing to upgrade
        // to.
        if (reported.Count == 0)
        {
            return NotAvailable;
        }

        // Only fixable vulnerabilities (ones advisories name a lifting version for) can
        // be resolved by an upgrade. Unfixable ones are not held against the choice.
        var fixableSet = vulnSet
            .Where(v => v.FixedVersions is not null && v.FixedVersions.Any(f => !string.IsNullOrWhiteSpace(f)))
            .ToList();

        // A vulnerability counts as resolved when the candidate is at or above any one of its fix
        // versions, so for a vuln fixed in 1.4.2 or 2.0.1, candidate 1.5.0 resolves it.
        var resolvers = reported
            .Where(candidate => fixableSet.All(vuln => ResolvesVulnerability(candidate, vuln)))
            .ToList();

        if (resolvers.Count == 0)
        {
            // No single candidate satisfies all fixable vulnerabilities at once, for example when
            // each fix line only patches its own issue.
            return NotAvailable;
        }

        // Prefer resolvers that stay within the current major; fall back to any resolver.
        var pool = resolvers.Where(candidate => VersionComparer.SameMajor(candidate, currentVersion)).ToList();
        if (pool.Count == 0)
        {
            pool = resolvers;
        }

        // The pool is non-empty here, so Aggregate without a seed cannot throw; on a tie the
        // earlier entry is kept.
        return pool.Aggregate((highest, version) =>
            VersionComparer.Compare(version, highest) > 0 ? version : highest);
    }

    private static bool ResolvesVulnerability(string candidate, CveDto vulnerability)
    {
        // The null-forgiving access holds only because callers pass vulnerabilities taken from
        // fixableSet, whose FixedVersions are non-null.
        return vulnerability.FixedVersions!
            .Where(fix => !string.IsNullOrWhiteSpace(fix))
            .Any(fix => VersionComparer.Compare(candidate, fix) >= 0);
    }
}
