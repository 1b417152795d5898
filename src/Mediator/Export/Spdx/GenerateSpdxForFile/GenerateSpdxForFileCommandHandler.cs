using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForScan;

namespace Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForFile;

public class GenerateSpdxForFileCommandHandler(
    IMediator mediator,
    IFileRepository fileRepository,
    ILogger<GenerateSpdxForFileCommandHandler> logger) : IRequestHandler<GenerateSpdxForFileCommandRequest, GenerateSpdxCommandResponse>
{
    public async Task<GenerateSpdxCommandResponse> Handle(GenerateSpdxForFileCommandRequest request, CancellationToken cancellationToken)
    {
        var file = await fileRepository.GetById(request.FileId, cancellationToken);
        if (file == null)
        {
            logger.LogError("File with id {FileId} not found", request.FileId);
            return new GenerateSpdxCommandResponse
            {
                FileContent = string.Empty,
                FileName = string.Empty,
                ContentType = string.Empty,
                Result = HandlerResponse.ResultType.NotFound,
            };
        }

        // Passing the File itself makes the scan-level handler name the output after the file
        // rather than after the scan's service and repository.
        return await mediator.Send(new GenerateSpdxCommandRequest
        {
            ScanId = file.ScanId,
            Version = request.Version,
            Format = request.Format,
            UserInfo = request.UserInfo,
            File = file,
        }, cancellationToken);
    }
}
