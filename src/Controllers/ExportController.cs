using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Models.PDF;
using Mddso.Common.Models.VEX;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Pdf;
using Jalridex.Mddso.Api.Generation;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.Generation;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Export.Csv;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllPackages;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForFile;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForScan;
using Jalridex.Mddso.Api.Mediator.Export.Spdx;
using Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForFile;
using Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForScan;
using Jalridex.Mddso.Api.Models.Generation.PDF;
using Jalridex.Mddso.Api.Models.Generation.VEX;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Every route is reachable both without a version segment and as api/v1.0/Export, and the
/// administrative policy applies to all actions, including those that add their own policy.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Export")]
public class ExportController : ControllerBase
{
    private IVexBuilderHelper _vexBuilderHelper;
    private IPdfBuilderHelper _pdfBuilderHelper;
    private IMediator _mediator;
    private jalridex.mdss.database.common.IFileRepository _fileRepository;

    /// <summary>
    /// Dependencies arrive through constructor injection and are stored as given; nothing here
    /// checks them for null.
    /// </summary>
    public ExportController(IVexBuilderHelper vexBuilderHelper, IPdfBuilderHelper pdfBuilderHelper, IMediator mediator, jalridex.mdss.database.common.IFileRepository fileRepository)
    {
        _vexBuilderHelper = vexBuilderHelper;
        _pdfBuilderHelper = pdfBuilderHelper;
        _mediator = mediator;
        _fileRepository = fileRepository;
    }

    /// <summary>
    /// The repository-level CycloneDX export narrows the report by the optional Reference query
    /// value, which is passed unchanged to both the report and the file-name builders.
    /// </summary>
    [HttpGet("cyclonedx/{repoId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CycloneDX report for repository")]
    public async Task<IActionResult> ExportCycloneDxReport([Required] string repoId, [FromQuery] GetReportQueryParams queryParams, CancellationToken cancellationToken = default)
    {
        // Checking the token before any work means a request cancelled in transit never reaches
        // the helpers.
        cancellationToken.ThrowIfCancellationRequested();
        // The lambda's ct comes from the wrapper, so the inner serializer observes that token
        // rather than capturing the outer one directly.
        return await ExportHelper.HandleCycloneDxExport(async ct =>
        {
            // The report and its file name are built in two separate calls with the same repoId
            // and Reference, so both describe the same repository and reference.
            var bom = await _vexBuilderHelper.CreateCycloneDxReport(repoId, queryParams.Reference);
            var fileName = await _vexBuilderHelper.CreateReportFileName(repoId, queryParams.Reference);
            return await ExportHelper.SerializeCycloneDxBom(bom, fileName, ct);
        }, cancellationToken);
    }

    /// <summary>
    /// The file-level CycloneDX export works through the scan the file belongs to, so the report
    /// content is that scan's.
    /// </summary>
    [HttpGet("cyclonedx/file/{fileId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CycloneDX report for a specific file scan")]
    public async Task<IActionResult> ExportCycloneDxFileReport([Required][FromRoute] string fileId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The file is resolved before entering the export wrapper, so an unknown fileId yields a
        // plain 404 without any report work.
        var file = await _fileRepository.GetById(fileId, cancellationToken);
        if (file is null)
        {
            return NotFound();
        }

        return await ExportHelper.HandleCycloneDxExport(async ct =>
        {
            // Only the file's ScanId feeds the report builder, which is called without a
            // cancellation token, while the file name is derived from the whole file record.
            var bom = await _vexBuilderHelper.CreateCycloneDxReportByScanId(file.ScanId);
            var fileName = await _vexBuilderHelper.CreateReportFileNameByScanId(file, ct);
            return await ExportHelper.SerializeCycloneDxBom(bom, fileName, ct);
        }, cancellationToken);
    }

    [HttpGet("spdx/{scanId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export an SPDX report for a specific scan")]
    public async Task<ActionResult> ExportSpdxScanReport([Required][FromRoute] string scanId, [Required][FromQuery] string format, [Required][FromQuery] string version, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The factory receives the parsed format, parsed version and user information from the
        // helper and returns the mediator request; the controller itself is passed so the helper
        // can build the HTTP result.
        return await ExportHelper.GenerateSpdxReport(format, version,
        (parsedFormat, parsedVersion, userInfo) => new GenerateSpdxCommandRequest
        {
            Format = parsedFormat,
            ScanId = scanId,
            Version = parsedVersion,
            UserInfo = userInfo
        }, _mediator, this, cancellationToken);
    }

    [HttpGet("spdx/file/{fileId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export an SPDX report for a specific file scan")]
    public async Task<ActionResult> ExportSpdxFileReport([Required][FromRoute] string fileId, [Required][FromQuery] string format, [Required][FromQuery] string version, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await ExportHelper.GenerateSpdxReport(format, version,
        (parsedFormat, parsedVersion, userInfo) => new GenerateSpdxForFileCommandRequest
        {
            Format = parsedFormat,
            FileId = fileId,
            Version = parsedVersion,
            UserInfo = userInfo
        }, _mediator, this, cancellationToken);
    }

    /// <summary>
    /// The all-scans PDF is driven entirely by query parameters and has no route identifier.
    /// </summary>
    [HttpGet("pdf/all-scans")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a PDF report for all scans")]
    public async Task<IActionResult> ExportAllScansPdfReport([FromQuery] AllScansPdfDto queryParams, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await ExportHelper.HandlePdfExport(async ct =>
        {
            // A new PdfBuilder is created per request around the shared helper, so no builder
            // state outlives one export.
            var pdfBuilder = new PdfBuilder(_pdfBuilderHelper);
            var pdfStream = await pdfBuilder.GenerateAllScansPdf(queryParams, PdfType.AllScans, ct);
            // The parameterless overload is used here because there is no single scan to name the
            // file after.
            var fileName = _pdfBuilderHelper.CreateReportFileName();
            return File(pdfStream, "application/pdf", fileName);
        }, cancellationToken);
    }

    /// <summary>
    /// The overview PDF takes a scanId and the ProductAddress query value, which goes to the
    /// builder but not to the file-name call.
    /// </summary>
    [HttpGet("pdf/overview/{scanId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a PDF overview report for repository")]
    public async Task<IActionResult> ExportOverviewPdfReport([Required] string scanId, [FromQuery] GetPdfQueryParam queryParams, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await ExportHelper.HandlePdfExport(async ct =>
        {
            var pdfBuilder = new PdfBuilder(_pdfBuilderHelper);
            var pdfStream = await pdfBuilder.GenerateOverviewPdf(scanId, queryParams.ProductAddress, PdfType.Overview, ct);
            // The file name is computed after the PDF stream is generated, using the same scanId.
            var fileName = await _pdfBuilderHelper.CreateReportFileName(scanId, ct);
            return File(pdfStream, "application/pdf", fileName);
        }, cancellationToken);
    }

    /// <summary>
    /// The SBOM PDF differs from the overview only in the builder method it calls; naming and
    /// content type are the same.
    /// </summary>
    [HttpGet("pdf/sbom/{scanId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a PDF SBOM report for repository")]
    public async Task<IActionResult> ExportSbomPdfReport([Required] string scanId, [FromQuery] GetPdfQueryParam queryParams, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await ExportHelper.HandlePdfExport(async ct =>
        {
            var pdfBuilder = new PdfBuilder(_pdfBuilderHelper);
            var pdfStream = await pdfBuilder.GenerateSbomPdf(scanId, queryParams.ProductAddress, PdfType.Sbom, ct);
            var fileName = await _pdfBuilderHelper.CreateReportFileName(scanId, ct);
            return File(pdfStream, "application/pdf", fileName);
        }, cancellationToken);
    }

    /// <summary>
    /// The file-level SBOM PDF keeps PdfType.Sbom but asks the builder to gather content by file
    /// id.
    /// </summary>
    [HttpGet("pdf/sbom/file/{fileId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a PDF SBOM report for a specific batch of files")]
    public async Task<IActionResult> ExportSbomPdfReportForFile([Required] string fileId, [FromQuery] GetPdfQueryParam queryParams, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return await ExportHelper.HandlePdfExport(async ct =>
        {
            var pdfBuilder = new PdfBuilder(_pdfBuilderHelper);
            var pdfStream = await pdfBuilder.GenerateSbomPdfForFile(fileId, queryParams.ProductAddress, PdfType.Sbom, ct);
            // The fileId is passed to the same file-name overload the scan-based actions call with
            // a scanId.
            var fileName = await _pdfBuilderHelper.CreateReportFileName(fileId, ct);
            return File(pdfStream, "application/pdf", fileName);
        }, cancellationToken);
    }

    /// <summary>
    /// CSV exports go through the mediator; the handler's response decides whether a file or an
    /// error status is returned.
    /// </summary>
    [HttpGet("csv/sbom/{scanId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CSV report for repository")]
    public async Task<IActionResult> ExportSbomCsvReportForScan([Required] string scanId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return await ExportHelper.HandleCsvExport(async ct =>
        {
            // The scan and file variants share GenerateSbomCsvCommandResponse, so both follow one
            // success and error path below.
            GenerateSbomCsvCommandResponse response = await _mediator.Send(new GenerateSbomCsvCommandRequest { ScanId = scanId }, ct);
            // ReturnStatusCodesForHandlerResponse maps the handler's outcome to a status code and
            // uses the lambda to produce the download; the final true enables range processing, so
            // clients may request byte ranges of the CSV.
            return this.ReturnStatusCodesForHandlerResponse(response, r =>
                File(r.CsvContent, "text/csv", r.FileName, true));
        }, cancellationToken);
    }

    [HttpGet("csv/sbom/file/{fileId}")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CSV report for a specific batch of files")]
    public async Task<IActionResult> ExportSbomCsvReportForFile([Required] string fileId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return await ExportHelper.HandleCsvExport(async ct =>
        {
            // Only the request type differs from the scan-level action; the handler is selected by
            // the request's type.
            GenerateSbomCsvCommandResponse response = await _mediator.Send(new GenerateSbomCsvForFileCommandRequest { FileId = fileId }, ct);
            return this.ReturnStatusCodesForHandlerResponse(response, r =>
                File(r.CsvContent, "text/csv", r.FileName, true));
        }, cancellationToken);
    }

    /// <summary>
    /// The CVE export requires an active license in addition to the controller-wide administrative
    /// policy, since ASP.NET Core requires every applied policy to pass.
    /// </summary>
    [HttpGet("csv/cves")]
    [Authorize(Policy = "HasActiveLicense")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CSV report of all CVEs from latest scans")]
    public async Task<IActionResult> ExportAllCvesCsv([FromQuery(Name = "Severity")] List<Severity> severity, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return await ExportHelper.HandleCsvExport(async ct =>
        {
            // The severities bound from repeated Severity query keys are forwarded to the handler
            // unchanged; any filtering by them happens there.
            GenerateAllCvesCsvCommandResponse response = await _mediator.Send(new GenerateAllCvesCsvCommandRequest { Severities = severity }, ct);
            return this.ReturnStatusCodesForHandlerResponse(response, r =>
                File(r.CsvContent, "text/csv", r.FileName, true)
            );
        }, cancellationToken);
    }

    /// <summary>
    /// The package export also requires the license policy and takes no filters, so each call asks
    /// for the full package list.
    /// </summary>
    [HttpGet("csv/packages")]
    [Authorize(Policy = "HasActiveLicense")]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Export a CSV report of all packages from latest scans")]
    public async Task<IActionResult> ExportAllPackagesCsv(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return await ExportHelper.HandleCsvExport(async ct =>
        {
            // The request carries no properties; the handler decides which scans count as latest
            // and what the file is named.
            GenerateAllPackagesCsvCommandResponse response = await _mediator.Send(new GenerateAllPackagesCsvCommandRequest(), ct);
            return this.ReturnStatusCodesForHandlerResponse(response, r =>
                File(r.CsvContent, "text/csv", r.FileName, true));
        }, cancellationToken);
    }
}
