/*
 * Response shape for a file listing: two required counts, the file items themselves and a flag
 * saying whether more items follow.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetFilesDto
{
    public required int Count { get; init; }
    
    public required int BlockedFiles { get; init; }

    public required IEnumerable<FileDto> Files { get; init; }

    public required bool HasMoreItems { get; init; }
}
