namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// Content of the all-scans PDF report: the scans grouped by connection, with totals.
/// </summary>
public sealed class PdfAllScansInformation
{
    public List<PdfConnectionScanInformation> ConnectionScans { get; init; } = [];

    public int TotalScans { get; init; }

    /// <summary>
    /// Scans with threats, secrets, blocked licences or vulnerable packages.
    /// </summary>
    public int ScansWithIssues { get; init; }
}
