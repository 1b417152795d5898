/*
 * Answers a file-listing query for one scan. It rejects an empty scan id, builds query options
 * from the paging and search fields, and picks one of three repository reads by the package and
 * archive flags, with packages taking precedence. Every read's page then goes through one shared
 * builder. The builder looks up pending archive progress for the scan from the cache and passes
 * it, with the set of its keys, to a mapping delegate chosen by each branch to produce the DTOs.
 */
using MediatR;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.caching;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetFiles;

public class GetFilesByScanIdQueryHandler : IRequestHandler<GetFilesByScanIdQuery, GetFilesResponse>
{
    private readonly IFileAdvancedRepository _fileAdvancedRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public GetFilesByScanIdQueryHandler(IFileAdvancedRepository fileAdvancedRepository, ICacheServiceFactory cacheServiceFactory)
    {
        _fileAdvancedRepository = fileAdvancedRepository;
        _cacheServiceFactory = cacheServiceFactory;
    }

    public async Task<GetFilesResponse> Handle(GetFilesByScanIdQuery request, CancellationToken cancellationToken)
    {
        // Null or empty ids stop here with an error result and an empty list, before any
        // repository or cache call is made.
        if (string.IsNullOrEmpty(request.ScanId))
        {
            return new GetFilesResponse
            {
                HasMoreItems = false,
                Files = [],
                Result = ResultType.Error,
                ResponseMessage = $"The scan id provided '{request.ScanId}' is invalid"
            };
        }

        var queryOptions = new QueryOptions
        {
            Page = request.Page,
            PageSize = request.PageSize,
            Search = request.Search
        };

        // IncludePackages wins over IncludeArchives: with both true, archive files with scan
        // results are read and IncludeArchives is ignored.
        if (request.IncludePackages)
        {
            return await GetFilesWithPackages(request, queryOptions, cancellationToken);
        }

        return request.IncludeArchives
            ? await GetFilesWithArchive(request, queryOptions, cancellationToken)
            : await GetFiles(request, queryOptions, cancellationToken);
    }

    private async Task<GetFilesResponse> GetFilesWithPackages(
        GetFilesByScanIdQuery request,
        QueryOptions queryOptions,
        CancellationToken cancellationToken)
    {
        PaginatedResult<ArchiveFileWithScanResult> archiveFiles = await _fileAdvancedRepository
            .GetArchiveFilesWithScanResultByScanId(request.ScanId, queryOptions, cancellationToken);

        // Archive entries map through ToFileDtoWithArchive with true as the first argument, while
        // the other two branches use ToFileDto.
        return await BuildResponse(
            archiveFiles,
            request.ScanId,
            (file, pending, pendingProgress) => file.ToFileDtoWithArchive(true, pending, pendingProgress),
            cancellationToken);
    }

    private async Task<GetFilesResponse> GetFilesWithArchive(
    GetFilesByScanIdQuery request,
    QueryOptions queryOptions,
    CancellationToken cancellationToken)
    {
        // The only difference from GetFiles is the true passed to the repository here, where
        // GetFiles passes false.
        var files =  await _fileAdvancedRepository
            .GetFilesWithScanFindingsByScanId(request.ScanId, queryOptions, true, cancellationToken);

        return await BuildResponse(
            files,
            request.ScanId,
            (file, pending, pendingProgress) => file.ToFileDto(pending, pendingProgress),
            cancellationToken);
    }

    private async Task<GetFilesResponse> GetFiles(
        GetFilesByScanIdQuery request,
        QueryOptions queryOptions,
        CancellationToken cancellationToken)
    {
        var files =  await _fileAdvancedRepository
            .GetFilesWithScanFindingsByScanId(request.ScanId, queryOptions, false, cancellationToken);

        return await BuildResponse(
            files,
            request.ScanId,
            (file, pending, pendingProgress) => file.ToFileDto(pending, pendingProgress),
            cancellationToken);
    }

    private async Task<GetFilesResponse> BuildResponse<TFile>(
        PaginatedResult<TFile> files,
        string scanId,
        Func<TFile, IReadOnlySet<string>, IReadOnlyDictionary<string, ArchivePendingDto>, FileDto> mapToDto,
        CancellationToken cancellationToken)
    {
        // An empty page returns success with HasMoreItems false and skips the cache lookup
        // entirely.
        if (!files.Items.Any())
        {
            return new GetFilesResponse
            {
                HasMoreItems = false,
                Files = [],
                Result = ResultType.Success
            };
        }

        // A new helper is built per call from the injected cache factory, and its progress map is
        // keyed by strings that the mapper looks up.
        var archivePendingHelper = new ArchivePendingHelper(_cacheServiceFactory);
        var pendingProgress = await archivePendingHelper.GetPendingFileProgressAsync(scanId, cancellationToken);
        // The set holds exactly the progress map's keys, compared ordinally, so the mapper can
        // test for pending entries by exact string.
        var pending = pendingProgress.Keys.ToHashSet(StringComparer.Ordinal);

        // Select is lazy, so mapping runs each time Files is enumerated rather than here, using
        // the pending data captured at this point.
        var filesDtoList = files.Items.Select(f => mapToDto(f, pending, pendingProgress));

        return new GetFilesResponse
        {
            HasMoreItems = files.HasMoreItems,
            Files = filesDtoList,
            Result = ResultType.Success
        };
    }
}
