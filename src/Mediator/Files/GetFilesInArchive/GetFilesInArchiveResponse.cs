/*
 * Result of the archive listing: one page of mapped scan results, plus HasMore to tell the caller
 * whether a further page exists.
 */
using Mddso.Common.Models.CoreDtos;

namespace Jalridex.Mddso.Api.Mediator.Files.GetFilesInArchive
{
    internal class GetFilesInArchiveResponse : HandlerResponse
    {
        public required List<CoreScanResultRestDto> CoreScanResults { get; init; }
        public required bool HasMore { get; init; }
    }
}
