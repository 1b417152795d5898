using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackages;
using Jalridex.Mddso.Api.Services.Export.Spdx;
using File = jalridex.mdss.database.common.File;

namespace Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForScan;

public class GenerateSpdxCommandHandler(
    IMediator mediator,
    IScanRepository scanRepository,
    ISpdxDocumentBuilderFactory spdxDocumentBuilderFactory,
    ISpdxFormatterFactory spdxFormatterFactory,
    ILogger<GenerateSpdxCommandHandler> logger) : IRequestHandler<GenerateSpdxCommandRequest, GenerateSpdxCommandResponse>
{
    public async Task<GenerateSpdxCommandResponse> Handle(GenerateSpdxCommandRequest request, CancellationToken cancellationToken)
    {
        // get scan
        var scan = await scanRepository.GetById(request.ScanId, cancellationToken);
        if (scan == null)
        {
            logger.LogError("Scan not found for SPDX generation: {ScanId}", request.ScanId);
            return GenerateErrorResponse(HandlerResponse.ResultType.NotFound,
                "Scan not found. The specified scan ID does not exist or has been deleted.");
        }

        // get packages
        var packagesResponse = await mediator.Send(new GetPackagesQueryRequest { ScanId = request.ScanId }, cancellationToken);
        // Any non-success from the package query, including NotFound, is reported as Error. The
        // query's own message is logged but not returned to the caller.
        if (packagesResponse.Result != HandlerResponse.ResultType.Success)
        {
            logger.LogError("Failed to retrieve packages for scan {ScanId}: {ResponseMessage}", request.ScanId, packagesResponse.ResponseMessage);
            return GenerateErrorResponse(HandlerResponse.ResultType.Error,
                "Failed to retrieve packages for SPDX generation.");
        }

        if (packagesResponse.Packages == null || packagesResponse.Packages.Count == 0)
        {
            logger.LogWarning("No packages found for scan {ScanId} during SPDX generation", request.ScanId);
            return GenerateErrorResponse(HandlerResponse.ResultType.Error,
                "No packages found for SPDX generation.");
        }

        // create spdx documents
        var spdxDocumentBuilder = spdxDocumentBuilderFactory.CreateSpdxDocumentBuilder(request.Version);
        // The document carries the requesting user's info and the package list checked above.
        // Version-specific structure comes from the builder the factory picked.
        var spdxDocument = spdxDocumentBuilder.WithUserInfo(request.UserInfo).WithPackages(packagesResponse.Packages).Build();

        // format spdx documents
        var spdxFormatter = spdxFormatterFactory.CreateSpdxFormatter(request.Format);
        var fileContent = spdxFormatter.Format(spdxDocument);
        var contentType = spdxFormatter.GetContentType();

        return new GenerateSpdxCommandResponse
        {
            ContentType = spdxFormatter.GetContentType(),
            FileContent = fileContent,
            FileName = GenerateFileName(scan, contentType, request.File),
            Result = HandlerResponse.ResultType.Success,
        };
    }

    /// <summary>
    /// The file ending is the text after the last slash in the content type, so "application/json"
    /// gives "json", and a type without a slash is used whole. Without a file, the name is
    /// service-repository-reference_date; a null AdditionalProperties leaves the service part
    /// empty, so the name then starts with a dash. With a file, the name is the file's name plus
    /// the date. The date is the scan start's calendar date formatted as yyyy-MM-dd.
    /// </summary>
    private static string GenerateFileName(ScanCompositeProjectionSql scan, string contentType, File? file = null)
    {
        var fileEnding = contentType.Split('/').Last() ?? throw new InvalidOperationException($"Unable to determine file ending from content type {contentType}.");

        var serviceName = scan.AdditionalProperties?.ServiceName;
        var repositoryName = scan.RepositoryName;
        var formattedDateTime = scan.StartTime.Date.ToString("yyyy-MM-dd");

        if (file == null)
        {
            return $"{serviceName}-{repositoryName}-{scan.RepositoryReference}_{formattedDateTime}.{fileEnding}";
        }

        return $"{file.Name}_{formattedDateTime}.{fileEnding}";
    }

    /// <summary>
    /// Shared shape for the early returns: every required string is empty, and only Result and
    /// ResponseMessage carry information.
    /// </summary>
    private static GenerateSpdxCommandResponse GenerateErrorResponse(HandlerResponse.ResultType result, string message)
    {
        return new GenerateSpdxCommandResponse
        {
            ContentType = string.Empty,
            FileName = string.Empty,
            FileContent = string.Empty,
            Result = result,
            ResponseMessage = message,
        };
    }
}
