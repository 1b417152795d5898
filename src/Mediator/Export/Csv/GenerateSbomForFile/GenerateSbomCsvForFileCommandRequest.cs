/*
 * Request for an SBOM CSV export, identified by a stored file's ID.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForFile;

public class GenerateSbomCsvForFileCommandRequest : IRequest<GenerateSbomCsvCommandResponse>
{
    public required string FileId { get; init; }
}
