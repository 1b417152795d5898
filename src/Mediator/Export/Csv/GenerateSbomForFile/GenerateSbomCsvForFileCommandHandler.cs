/*
 * Resolves a stored file to its scan and reuses the scan-level SBOM CSV export. A missing file
 * yields a NotFound response with an empty name and Stream.Null. Otherwise a request for the
 * file's ScanId is sent through the mediator, and its response or exception reaches the caller
 * unchanged.
 */
using MediatR;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForScan;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForFile;

public class GenerateSbomCsvForFileCommandHandler(IMediator mediator, IFileRepository fileRepository) : IRequestHandler<GenerateSbomCsvForFileCommandRequest, GenerateSbomCsvCommandResponse>
{
    public async Task<GenerateSbomCsvCommandResponse> Handle(GenerateSbomCsvForFileCommandRequest request, CancellationToken cancellationToken)
    {
        var file = await fileRepository.GetById(request.FileId, cancellationToken);

        if (file == null)
        {
            return new GenerateSbomCsvCommandResponse
            {
                CsvContent = Stream.Null,
                FileName = string.Empty,
                Result = HandlerResponse.ResultType.NotFound,
            };
        }

        return await mediator.Send(new GenerateSbomCsvCommandRequest
        {
            ScanId = file.ScanId,
        }, cancellationToken);
    }
}
