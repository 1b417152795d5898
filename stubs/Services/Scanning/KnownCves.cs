// Stand-in for the scanning engine's vulnerability database: the CVEs it holds for a few known package
// versions (public advisories, CVSS v3.1 as NVD scores them), attached to the packages a manifest names.
// Not the real engine's data.
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Jalridex.StandIn.Services.Scanning;

/// <summary>
/// The vulnerabilities known for a package version, by ecosystem, name and version.
/// </summary>
public static class KnownCves
{
    private static readonly Dictionary<(string Ecosystem, string Name, string Version), Advisory[]> ByPackage = new()
    {
        [("npm", "lodash", "4.17.20")] =
        [
            new("CVE-2021-23337", Severity.High, 7.2, "AV:N/AC:L/PR:H/UI:N/S:U/C:H/I:H/A:H", "CWE-94", "4.17.21"),
            new("CVE-2020-28500", Severity.Medium, 5.3, "AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:L", "CWE-1333", "4.17.21")
        ],
        [("npm", "express", "4.17.1")] =
        [
            new("CVE-2022-24999", Severity.High, 7.5, "AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:H", "CWE-1321", "4.17.3"),
            new("CVE-2024-29041", Severity.Medium, 6.1, "AV:N/AC:L/PR:N/UI:R/S:C/C:L/I:L/A:N", "CWE-601", "4.19.2")
        ],
        [("npm", "express", "4.18.2")] =
        [
            new("CVE-2024-29041", Severity.Medium, 6.1, "AV:N/AC:L/PR:N/UI:R/S:C/C:L/I:L/A:N", "CWE-601", "4.19.2"),
            new("CVE-2024-43796", Severity.Low, 5.0, "AV:N/AC:H/PR:N/UI:R/S:U/C:L/I:L/A:L", "CWE-79", "4.20.0")
        ],
        [("pypi", "requests", "2.31.0")] =
        [
            new("CVE-2024-35195", Severity.Medium, 5.6, "AV:L/AC:H/PR:H/UI:R/S:U/C:H/I:H/A:N", "CWE-670", "2.32.0")
        ],
        [("pypi", "django", "5.0.1")] =
        [
            new("CVE-2024-24680", Severity.High, 7.5, "AV:N/AC:L/PR:N/UI:N/S:U/C:N/I:N/A:H", "CWE-400", "5.0.2")
        ]
    };

    /// <summary>
    /// The CVEs of this package version (new copies), none for a version the database doesn't know.
    /// </summary>
    public static List<SbomVulnerability> For(string ecosystem, string name, string version) =>
        ByPackage.TryGetValue((ecosystem.ToLowerInvariant(), name.ToLowerInvariant(), version), out var known)
            ? known.Select(Cve).ToList()
            : [];

    /// <summary>
    /// The CVEs of the packages, by severity (the engine's verdict counts for a file).
    /// </summary>
    public static VulnerabilityIssues Count(IEnumerable<SourceCodePackage> packages)
    {
        var severities = packages.SelectMany(p => p.Vulnerabilities ?? []).Select(v => v.Severity).ToList();
        return new VulnerabilityIssues
        {
            Critical = severities.Count(s => s == Severity.Critical), High = severities.Count(s => s == Severity.High),
            Medium = severities.Count(s => s == Severity.Medium), Low = severities.Count(s => s == Severity.Low),
            Unknown = severities.Count(s => s == Severity.Unknown)
        };
    }

    /// <summary>One advisory: the CVE, its severity, CVSS v3.1 score and vector, weakness and first fixed version.</summary>
    private sealed record Advisory(string Id, Severity Severity, double Score, string Vector, string Cwe, string FixedIn);

    private static SbomVulnerability Cve(Advisory advisory)
    {
        var (id, severity, score, vector, cwe, fixedIn) = advisory;
        return new SbomVulnerability
        {
            Id = id,
            Severity = severity,
            Source = "NVD",
            Cwes = [cwe],
            FixedVersions = fixedIn,
            Ratings =
            [
                new CveRating
                {
                    Source = new RatingSource { Name = "NVD", Url = $"https://nvd.nist.gov/vuln/detail/{id}" },
                    Score = score, Severity = severity.ToString().ToLowerInvariant(), Method = "CVSSv31", Vector = $"CVSS:3.1/{vector}"
                }
            ]
        };
    }
}
