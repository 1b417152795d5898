namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// Content of the SBOM PDF report: the summary and the packages, vulnerable ones first.
/// </summary>
public sealed class PdfSbomInformation
{
    public required PdfSummary Summary { get; init; }

    public List<PdfPackage> Packages { get; init; } = [];

    public int TotalPackages { get; init; }

    public int VulnerablePackages { get; init; }
}
