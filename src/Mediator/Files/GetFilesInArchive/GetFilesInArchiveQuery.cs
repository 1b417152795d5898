using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Files.GetFilesInArchive
{
    // Query to get files inside the parent scan results id of archive type
    internal class GetFilesInArchiveQuery : IRequest<GetFilesInArchiveResponse>
    {
        public required string ScanResultId { get; init; }
        /// <summary>
        /// Page size; also the divisor used to turn Offset into a page.
        /// </summary>
        public required int Count { get; init; }
        public required int Offset { get; init; }
    }
}
