using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// The scans of one connection in the all-scans PDF report, summarised by its latest scan.
/// </summary>
public sealed class PdfConnectionScanInformation
{
    public required PdfSummary Summary { get; init; }

    public StorageContentType ConnectionType { get; init; }

    public List<PdfScan> Scans { get; init; } = [];
}
