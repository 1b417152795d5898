/*
 * Answers a paged request for the files inside an archive scan result. The query's Count and
 * Offset become repository QueryOptions. The repository returns one page of core scan results for
 * the parent ScanResultId, and each item is mapped to a REST DTO. The response carries the mapped
 * page and whether more items follow.
 */
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models.CoreDtos;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Files.GetFilesInArchive
{
    // Retrieve files in an archive along with their scan results
    internal class GetFilesInArchiveHandler : IRequestHandler<GetFilesInArchiveQuery, GetFilesInArchiveResponse>
    {
        private readonly IFileAdvancedRepository _advancedRepository;

        public GetFilesInArchiveHandler(IFileAdvancedRepository advancedRepository)
        {
            _advancedRepository = advancedRepository;
        }

        public async Task<GetFilesInArchiveResponse> Handle(GetFilesInArchiveQuery request, CancellationToken cancellationToken)
        {
            // PageSize equals Count, and the page number comes from QueryOptions.CalculatePage
            // with the same Count and Offset, so both values must describe one page size.
            var options = new QueryOptions
            {
                Page = QueryOptions.CalculatePage(request.Count, request.Offset),
                PageSize = request.Count
            };

            var coreScanResults = await _advancedRepository.GetFilesInArchiveResults(request.ScanResultId, options, cancellationToken);
            var coreScanResultDtos = coreScanResults.Items.Select(CoreScanResultMapper.ToDto).ToList();
            // Empty archive, return nothing
            if (coreScanResultDtos.Count == 0)
            {
                // An empty page reports HasMore false whatever the repository's HasMoreItems says.
                // Both branches report Success, and exceptions from the repository are not caught
                // here.
                return new GetFilesInArchiveResponse
                {
                    CoreScanResults = [],
                    HasMore = false,
                    Result = HandlerResponse.ResultType.Success
                };
            }

            return new GetFilesInArchiveResponse
            {
                CoreScanResults = coreScanResultDtos,
                HasMore = coreScanResults.HasMoreItems,
                Result = HandlerResponse.ResultType.Success
            };
        }
    }
}
