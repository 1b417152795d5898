/*
 * Result of a file listing: one page of file DTOs and whether more pages follow.
 */
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetFiles;

public class GetFilesResponse : HandlerResponse
{
    public required IEnumerable<FileDto> Files { get; init; }
    public required bool HasMoreItems { get; init; }
}
