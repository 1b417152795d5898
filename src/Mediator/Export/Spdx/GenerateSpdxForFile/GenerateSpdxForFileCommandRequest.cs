using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForFile;

/// <summary>
/// The file-based counterpart of the scan request. The scan is looked up from the file.
/// </summary>
public class GenerateSpdxForFileCommandRequest : IRequest<GenerateSpdxCommandResponse>
{
    public required string FileId { get; init; }
    public required SpdxVersion Version { get; init; }
    public required SpdxFormat Format { get; init; }
    public required UserInfo UserInfo { get; init; }
}
