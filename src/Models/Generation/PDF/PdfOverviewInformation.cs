namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// Content of the overview PDF report of one scan: its summary and its files (container files,
/// then binaries).
/// </summary>
public sealed class PdfOverviewInformation
{
    private List<PdfFile>? files;

    public PdfSummary? Summary { get; init; }

    public List<PdfFile> ContainerFiles { get; init; } = [];

    public List<PdfFile> BinariesFiles { get; init; } = [];

    /// <summary>
    /// All files of the report: container files, then binaries.
    /// </summary>
    public List<PdfFile> Files => files ??= [.. ContainerFiles, .. BinariesFiles];

    public int TotalFiles { get; init; }

    public int BlockedFiles { get; init; }

    /// <summary>
    /// Files that are blocked or carry a blocked licence.
    /// </summary>
    public int FilesWithIssues => Files.Count(file => file.IsBlocked || file.LicenseRisk.Count != 0);
}
