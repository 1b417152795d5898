namespace Mddso.Common.Models;

/// <summary>
/// Newest published version of a package; ReleaseDate is as the registry gives it (ISO 8601).
/// </summary>
public class LatestPackageInfo
{
    public string? Version { get; set; }

    public string? ReleaseDate { get; set; }
}
