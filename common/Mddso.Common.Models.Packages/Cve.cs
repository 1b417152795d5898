using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Models.Packages;

/// <summary>
/// A known vulnerability affecting a package. FixedVersion lists fixing versions separated by ", ".
/// </summary>
public class Cve
{
    public string Id { get; set; } = string.Empty;

    public string? Source { get; set; }

    public Severity Severity { get; set; }

    public List<string>? Aliases { get; set; }

    public IEnumerable<string>? Cwes { get; set; }

    public string? FixedVersion { get; set; }

    public List<string>? FixedVersions { get; set; }

    public Epss? Epss { get; set; }

    public List<CveRating>? Ratings { get; set; }
}
