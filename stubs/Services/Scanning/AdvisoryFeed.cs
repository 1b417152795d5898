// Stand-in for the scanning engine's vulnerability database: the advisories a person keeps in a local text
// file (CORE_STANDIN_ADVISORIES), one a line, "<ecosystem> <package> <version> <advisory id> [severity]"
// ('#' starts a comment). Read at every analysis, so an advisory added later shows in the next scan of the
// same file. Not the real engine's database.
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models.Packages;

namespace Jalridex.StandIn.Services.Scanning;

/// <summary>
/// The advisories of the feed file that name a package version.
/// </summary>
public static class AdvisoryFeed
{
    public const string PathVariable = "CORE_STANDIN_ADVISORIES";

    /// <summary>
    /// The vulnerabilities the feed lists for this package version (ecosystem and name ignore case); none when
    /// no feed file is set or it is missing.
    /// </summary>
    public static List<SbomVulnerability> For(string ecosystem, string name, string version)
    {
        var path = Environment.GetEnvironmentVariable(PathVariable);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return [];
        }

        return File.ReadLines(path)
            .Select(line => line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Where(f => f.Length >= 4 && f[0].Equals(ecosystem, StringComparison.OrdinalIgnoreCase)
                && f[1].Equals(name, StringComparison.OrdinalIgnoreCase) && f[2] == version)
            .Select(f => new SbomVulnerability
            {
                Id = f[3],
                Severity = f.Length > 4 && Enum.TryParse<Severity>(f[4], true, out var severity) ? severity : Severity.Unknown,
                Source = path
            })
            .DistinctBy(v => v.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
