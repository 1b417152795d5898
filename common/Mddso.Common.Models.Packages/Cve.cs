namespace Mddso.Common.Models.Packages;

/// <summary>
/// A known vulnerability affecting a package (minimal version: the fields stored with packages).
/// </summary>
public class Cve
{
    public string Id { get; set; } = string.Empty;

    public string? Source { get; set; }

    public string? Severity { get; set; }

    public List<string>? Aliases { get; set; }

    public List<string>? Cwes { get; set; }

    public string? FixedVersion { get; set; }

    public List<string>? FixedVersions { get; set; }
}
