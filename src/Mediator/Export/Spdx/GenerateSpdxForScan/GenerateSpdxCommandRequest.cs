using MediatR;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using File = jalridex.mdss.database.common.File;

namespace Jalridex.Mddso.Api.Mediator.Export.Spdx.GenerateSpdxForScan;

/// <summary>
/// File is set only when the export is for a single file. It changes only the file name, not the
/// package set.
/// </summary>
public class GenerateSpdxCommandRequest : IRequest<GenerateSpdxCommandResponse>
{
    public required string ScanId { get; init; }
    public required SpdxVersion Version { get; init; }
    public required SpdxFormat Format { get; init; }
    public required UserInfo UserInfo { get; init; }
    public File? File { get; set; }
}
