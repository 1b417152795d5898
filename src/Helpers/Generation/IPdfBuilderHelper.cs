using Jalridex.Mddso.Api.Dtos.Pdf;
using Jalridex.Mddso.Api.Models.Generation.PDF;
using PdfSharp.Drawing;

namespace Jalridex.Mddso.Api.Helpers.Generation;

/// <summary>
/// Interface for PdfBuilder helper methods.
/// </summary>
public interface IPdfBuilderHelper
{
    /// <summary>
    /// Returns all scan records for the pdf report.
    /// </summary>
    /// <param name="queryParams">The query that provides the filtering options.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task.</returns>
    public Task<PdfAllScansInformation> GetPdfAllScansInformation(AllScansPdfDto queryParams, CancellationToken cancellationToken);
    
    /// <summary>
    /// Returns the information for the overview pdf.
    /// </summary>
    /// <param name="scanId">The scan that is the basis for the report.</param>
    /// <param name="hostUrl">The core service URL address.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task.</returns>
    public Task<PdfOverviewInformation> GetPdfOverviewInformation(string scanId, string hostUrl, CancellationToken cancellationToken);
    
    /// <summary>
    /// Returns the information for the sbom pdf.
    /// </summary>
    /// <param name="scanId">The scan that is the basis for the report.</param>
    /// <param name="productAddress">The host address for the core product.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="scannedFileName">The specific file name for the scan result that is the basis for the report.</param>
    /// If scannedFileName is not supplied, the first result from the scan is used.
    /// <returns>Task.</returns>
    public Task<PdfSbomInformation> GetPdfSbomInformation(string scanId, string productAddress,
        CancellationToken cancellationToken, string scannedFileName = null);
    /// <summary>
    /// Builds the SBOM information from a file ID rather than a scan ID and file name. Unlike
    /// GetPdfSbomInformation, the cancellation token is required and comes last.
    /// </summary>
    public Task<PdfSbomInformation> GetPdfSbomInformationByFileId(string fileId, string productAddress, CancellationToken cancellationToken);
    /// <summary>
    /// Creates a file name for the pdf report at the hash directory level.
    /// </summary>
    /// <param name="scanId">The scan id that is the basis for the report.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task string.</returns>
    public Task<string> CreateReportFileName(string scanId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Creates a file name for the sbom pdf report with an attempted local file system unique name
    /// </summary>
    /// <returns>String.</returns>
    public string CreateReportFileName();
    
    /// <summary>
    /// Measures the height that the text will require when printed.
    /// </summary>
    /// <param name="text">The string text that will be measured.</param>
    /// <param name="font">The font used to print the text.</param>
    /// <param name="layoutRectangle">The rectangle that limits the width of the text.</param>
    /// <returns>The height of the text.</returns>
    public double MeasureTextHeight(string text, XFont font,
        XRect layoutRectangle);
}
