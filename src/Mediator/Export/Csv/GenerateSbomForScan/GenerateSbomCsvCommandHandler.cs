/*
 * Exports one scan's SBOM as CSV by reusing the data gathered for the PDF report. Handle loads the
 * PDF SBOM information for the scan, maps each package to a CsvPackage row and writes the rows
 * through the CSV helper. The file is named after the summary's repository name, sanitized with a
 * csv extension. Non-cancellation failures are logged with the scan ID and rethrown as
 * InvalidOperationException with the cause inside.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.Generation;
using Jalridex.Mddso.Api.Models.Export.Csv;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForScan;

public class GenerateSbomCsvCommandHandler(
    IPdfBuilderHelper pdfBuilderHelper,
    ICsvExportHelper csvExportHelper,
    ILogger<GenerateSbomCsvCommandHandler> logger) : IRequestHandler<GenerateSbomCsvCommandRequest, GenerateSbomCsvCommandResponse>
{
    public async Task<GenerateSbomCsvCommandResponse> Handle(GenerateSbomCsvCommandRequest request, CancellationToken cancellationToken)
    {
        logger.LogInformation("Starting SBOM CSV export for scan {ScanId}", request.ScanId);
        try
        {
            var sbomInformation = await pdfBuilderHelper.GetPdfSbomInformation(request.ScanId, string.Empty, cancellationToken);
            var csvPackages = sbomInformation.Packages.Select(CsvPackage.FromPdfPackage).ToList();
            var memoryStream = await csvExportHelper.WriteRecordsAsync(csvPackages, cancellationToken);

            logger.LogInformation("Successfully generated SBOM CSV export for scan {ScanId}", request.ScanId);

            return new GenerateSbomCsvCommandResponse
            {
                FileName = FileNameHelper.GetSanitizedExportFilename(sbomInformation.Summary.RepositoryName, "csv"),
                CsvContent = memoryStream,
                Result = HandlerResponse.ResultType.Success,
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded by the filter above, so it reaches the caller as-is instead
            // of being reported as a failed export.
            var errorMessage = $"Failed to generate SBOM CSV export for scan '{request.ScanId}'.";
            logger.LogError(ex, "{ErrorMessage} Exception details: {Message}", errorMessage, ex.Message);
            throw new InvalidOperationException(errorMessage, ex);
        }
    }
}
