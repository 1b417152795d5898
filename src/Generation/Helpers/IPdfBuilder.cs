using Jalridex.Mddso.Api.Dtos.Pdf;
using Jalridex.Mddso.Api.Models.Generation.PDF;

namespace Jalridex.Mddso.Api.Generation.Helpers;

/// <summary>
/// Renders the PDF reports; each call returns a new stream positioned at its start, owned by the
/// caller.
/// </summary>
public interface IPdfBuilder
{
    /// <summary>
    /// Report of all scans matching the filters, grouped by connection.
    /// </summary>
    Task<Stream> GenerateAllScansPdf(AllScansPdfDto queryParams, PdfType type, CancellationToken cancellationToken);

    /// <summary>
    /// Overview report of one scan: its summary and its files.
    /// </summary>
    Task<Stream> GenerateOverviewPdf(string scanId, string productAddress, PdfType type, CancellationToken cancellationToken);

    /// <summary>
    /// SBOM report of one scan: its summary and its packages.
    /// </summary>
    Task<Stream> GenerateSbomPdf(string scanId, string productAddress, PdfType type, CancellationToken cancellationToken);

    /// <summary>
    /// SBOM report of the scan result of one file.
    /// </summary>
    Task<Stream> GenerateSbomPdfForFile(string fileId, string productAddress, PdfType type, CancellationToken cancellationToken);
}
