using Mddso.Common.Models.Packages;

namespace Mddso.Common.Helpers.Packages;

/// <summary>
/// Package and vulnerability list helpers shared by the services.
/// </summary>
public static partial class PackageHelper
{
    /// <summary>
    /// Drops vulnerabilities that repeat an earlier one under another id: an entry is left out when
    /// its id, or one of its aliases, is the id or an alias of an entry already kept. Order is kept,
    /// so the first-listed id of each vulnerability wins. Ids compare case-insensitively.
    /// </summary>
    public static List<Cve> RemoveAliasedVulnerabilities(IEnumerable<Cve> vulnerabilities)
    {
        ArgumentNullException.ThrowIfNull(vulnerabilities);

        var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var kept = new List<Cve>();
        foreach (var vulnerability in vulnerabilities)
        {
            if (vulnerability is null || string.IsNullOrEmpty(vulnerability.Id))
            {
                continue;
            }

            var aliases = vulnerability.Aliases?.Where(a => !string.IsNullOrEmpty(a)).ToList() ?? [];
            if (known.Contains(vulnerability.Id) || aliases.Any(known.Contains))
            {
                continue;
            }

            kept.Add(vulnerability);
            known.Add(vulnerability.Id);
            known.UnionWith(aliases);
        }

        return kept;
    }

    /// <summary>
    /// Converts SBOM-engine vulnerabilities to the stored <see cref="Cve"/> shape, one per distinct id.
    /// FixedVersions ("a, b") is kept as FixedVersion and also split into the FixedVersions list.
    /// </summary>
    public static List<Cve> ExtractVulnerabilities(IEnumerable<SbomVulnerability> vulnerabilities)
    {
        ArgumentNullException.ThrowIfNull(vulnerabilities);

        return vulnerabilities
            .Where(v => v is not null && !string.IsNullOrEmpty(v.Id))
            .DistinctBy(v => v.Id, StringComparer.OrdinalIgnoreCase)
            .Select(v => new Cve
            {
                Id = v.Id,
                Source = v.Source,
                Severity = v.Severity,
                Aliases = v.Aliases?.ToList(),
                Cwes = v.Cwes?.ToList(),
                FixedVersion = v.FixedVersions,
                FixedVersions = string.IsNullOrEmpty(v.FixedVersions)
                    ? []
                    : [.. v.FixedVersions.Split(", ", StringSplitOptions.RemoveEmptyEntries)],
                Epss = v.Epss,
                Ratings = v.Ratings?.ToList()
            })
            .ToList();
    }
}
