namespace Jalridex.Mddso.Api.Dtos.Packages;

/// <summary>
/// A directly uploaded file in which a package was found, and when it was scanned.
/// </summary>
public class DirectFilePackageDto
{
    public string? FileName { get; init; }

    public DateTime? Scanned { get; init; }

    public string? ScanResultId { get; init; }
}
