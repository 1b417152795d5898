namespace Mddso.Common.Models.Packages;

/// <summary>
/// Newest published version of a package, as the API returns it.
/// </summary>
public class LatestPackageInfoDto
{
    public string? Version { get; init; }

    public string? ReleaseDate { get; init; }

    public static LatestPackageInfoDto FromModel(LatestPackageInfo latest) => new()
    {
        Version = latest.Version,
        ReleaseDate = latest.ReleaseDate
    };
}
