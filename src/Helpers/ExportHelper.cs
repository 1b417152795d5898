using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Export.Spdx;
using Jalridex.Mddso.Api.Models.Export.CycloneDx;
using Serilog;

namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// Helper class for handling export operations.
/// </summary>
internal static class ExportHelper
{
    /// <summary>
    /// Each export format keeps its own logger and response texts for out-of-memory failures, so
    /// the log shows which report ran out of memory.
    /// </summary>
    internal const string OomPdfLoggerErrorMessage = "Pdf export failed due to insufficient memory.";
    internal const string OomPdfResponseMessage = "Server ran out of memory while generating the Pdf report.";
    internal const string OomCycloneDxLoggerErrorMessage = "CycloneDX export failed due to insufficient memory.";
    internal const string OomCycloneDxResponseMessage = "Server ran out of memory while generating the CycloneDX report.";
    internal const string OomCsvLoggerErrorMessage = "CSV export failed due to insufficient memory.";
    internal const string OomCsvResponseMessage = "Server ran out of memory while generating the CSV report.";
    internal const string CsvExportFailedResponseMessage = "Failed to generate the CSV export.";

    /// <summary>
    /// Indented output makes CycloneDX downloads readable, but it also makes them larger than
    /// compact JSON.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    /// <summary>
    /// Creates a BadRequest object result with the specified error message.
    /// </summary>
    /// <param name="message">The error message to include in the response.</param>
    /// <returns>A BadRequestObjectResult containing the specified message.</returns>
    internal static BadRequestObjectResult CreateBadRequestResponse(string message)
    {
        return new BadRequestObjectResult(message);
    }

	/// <summary>
	/// Builds a CycloneDX JSON <see cref="FileStreamResult"/> from the serialized BOM model.
	/// </summary>
	/// <param name="bom">Model containing BOM JSON.</param>
	/// <param name="fileName">Sanitized export filename.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	internal static async Task<FileStreamResult> SerializeCycloneDxBom(object bom, string fileName, CancellationToken cancellationToken)
	{
		// The stream is not disposed here because FileStreamResult disposes it after the response
		// body is written.
		var memoryStream = new MemoryStream();
		await JsonSerializer.SerializeAsync(memoryStream, bom, JsonOptions, cancellationToken);

		// SerializeAsync leaves the position at the end. Without rewinding, FileStreamResult would
		// send an empty body.
		memoryStream.Seek(0, SeekOrigin.Begin);

		return new FileStreamResult(memoryStream, "application/json") { FileDownloadName = fileName };
	}

    internal static async Task<ActionResult> GenerateSpdxReport(
        string format,
        string version,
        Func<SpdxFormat, SpdxVersion, global::jalridex.mdss.eventbus.common.UserInfo, IRequest<GenerateSpdxCommandResponse>> createRequest,
        IMediator mediator,
        ExportController controller,
        CancellationToken cancellationToken)
    {
        // Parsing ignores case, so "json" and "JSON" both match. Unparsable text returns 400
        // before any request is built or sent.
        if (!Enum.TryParse(format, ignoreCase: true, out SpdxFormat spdxFormat))
        {
            return controller.BadRequest("Invalid SPDX format: " + format);
        }
        if (!Enum.TryParse(version, ignoreCase: true, out SpdxVersion spdxVersion))
        {
            return controller.BadRequest("Invalid SPDX version: " + version);
        }

        // The caller's user info is attached here, so createRequest only decides which command
        // type to build.
        var request = createRequest(spdxFormat, spdxVersion, controller.GetUserInfo());
        var response = await mediator.Send(request, cancellationToken);
        return controller.ReturnStatusCodesForHandlerResponse(response, _ =>
        {
            // FileContent is a string and is always encoded as UTF-8, whatever ContentType the
            // handler reports.
            return controller.File(System.Text.Encoding.UTF8.GetBytes(response.FileContent), response.ContentType, response.FileName);
        });
    }

    /// <summary>
    /// Handles PDF export operations with proper exception handling and error responses.
    /// </summary>
    /// <param name="exportFunc">The function that performs the actual PDF export operation.</param>
    /// <returns>
    /// An <see cref="IActionResult"/> containing either the successful export result or an appropriate error response.
    /// Returns FileStreamResult on success, or BadRequest with error message on failure.
    /// </returns>
    internal static async Task<IActionResult> HandlePdfExport(
        Func<CancellationToken, Task<FileStreamResult>> exportFunc,
        CancellationToken cancellationToken = default)
    {
        // The OutOfMemoryException handler must come before the general Exception handler, or the
        // compiler rejects the unreachable clause.
        try
        {
            // Execute the actual export operation
            var result = await exportFunc(cancellationToken);
            return result;
        }
        catch (OutOfMemoryException ex)
        {
            // Log as error because it's a severe condition that needs attention
            Log.Error(ex, OomPdfLoggerErrorMessage);
            // Out-of-memory is reported as 400 with a fixed text, not as 500.
            return CreateBadRequestResponse(OomPdfResponseMessage);
        }
        catch (Exception ex)
        {
            // Log the exception for debugging purposes
			Log.Error(ex, "Pdf export failed with exception: {_message}", ex.Message);
            
            // Return BadRequest with the original exception message
            return CreateBadRequestResponse(ex.Message);
        }
    }

    /// <summary>
    /// Handles CSV export operations with proper exception handling and error responses.
    /// </summary>
    /// <param name="exportFunc">The function performing the CSV export and returning an <see cref="IActionResult"/>.</param>
    /// <param name="cancellationToken">Cancellation token passed to the export function.</param>
    /// <returns>
    /// The successful <see cref="IActionResult"/> from the export function, or a BadRequest result containing an error message on failure.
    /// When the server runs out of memory an OutOfMemory-specific response is returned.
    /// </returns>
    internal static async Task<IActionResult> HandleCsvExport(
        Func<CancellationToken, Task<IActionResult>> exportFunc,
        CancellationToken cancellationToken = default)
    {
        // Unlike PDF and CycloneDX, CSV failures other than out-of-memory hide the exception text
        // behind CsvExportFailedResponseMessage.
        try
        {
            // Execute the actual export operation
            var result = await exportFunc(cancellationToken);
            return result;
        }
        catch (OutOfMemoryException ex)
        {
            // Log as error because it's a severe condition that needs attention
            Log.Error(ex, OomCsvLoggerErrorMessage);
            // Out-of-memory still gets its own message, so clients can tell it apart from other
            // CSV failures.
            return CreateBadRequestResponse(OomCsvResponseMessage);
        }
        catch (Exception ex)
        {
            // Log the exception for debugging purposes
			Log.Error(ex, "CSV export failed with exception: {_message}", ex.Message);

            // Return a generic error message instead of the raw exception message
            return CreateBadRequestResponse(CsvExportFailedResponseMessage);
        }
    }

    /// <summary>
    /// Handles CycloneDX export operations with proper exception handling and error responses.
    /// </summary>
    /// <param name="exportFunc">Function that performs the export and returns an <see cref="IActionResult"/>.</param>
    /// <param name="cancellationToken">Cancellation token forwarded to the export function.</param>
    /// <returns>
    /// The successful result from the export function or a BadRequest containing a descriptive error message on failure.
    /// An OutOfMemory-specific message is returned when the server runs out of memory.
    /// </returns>
    internal static async Task<IActionResult> HandleCycloneDxExport(
        Func<CancellationToken, Task<IActionResult>> exportFunc,
        CancellationToken cancellationToken = default)
    {
        // Same pattern as HandlePdfExport: any exception other than out-of-memory sends its own
        // message back to the client.
        try
        {
            // Execute the actual export operation
            var result = await exportFunc(cancellationToken);
            return result;
        }
        catch (OutOfMemoryException ex)
        {
            // Log as error because it's a severe condition that needs attention
            Log.Error(ex, OomCycloneDxLoggerErrorMessage);
            return CreateBadRequestResponse(OomCycloneDxResponseMessage);
        }
        catch (Exception ex)
        {
            // Log the exception for debugging purposes
			Log.Error(ex, "CycloneDX export failed with exception: {_message}", ex.Message);

            // Return BadRequest with the original exception message
            return CreateBadRequestResponse(ex.Message);
        }
    }
}
