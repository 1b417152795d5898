/*
 * Answers the realtime-storage query by loading scans whose type is Realtime from the scan
 * repository and collecting their distinct, non-null storage ids. It then fetches each storage's
 * info concurrently through the storage client and maps the results to DTOs. A null or empty item
 * list returns a successful response with no storages.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Classes;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.RTP;

namespace Jalridex.Mddso.Api.Mediator.RTP.GetStoragesWithRealTime;

public class GetStoragesWithRealtimeHandler(IScanRepository scanRepository, IStorageClient storageClient)
    : IRequestHandler<GetStoragesWithRealtimeQuery, GetStoragesWithRealtimeResponse>
{
    public async Task<GetStoragesWithRealtimeResponse> Handle(
        GetStoragesWithRealtimeQuery request,
        CancellationToken cancellationToken)
    {
        var paginated = await scanRepository
            .GetByPredicate(s => s.ScanType == ScanType.Realtime, cancellationToken: cancellationToken);

        var realtimeScans = paginated.Items;

        if (realtimeScans is null || !realtimeScans.Any())
        {
            return new GetStoragesWithRealtimeResponse
                { Storages = [], Result = HandlerResponse.ResultType.Success };
        }

        // The HashSet drops duplicate ids, so a storage shared by several realtime scans is
        // fetched once. Scans without a storage id are skipped.
        var storageIds = realtimeScans
            .Where(r => r.StorageId is not null)
            .Select(r => r.StorageId!)
            .ToHashSet();

        var storageTasks = storageIds.Select(id => storageClient.GetStorageInfo(id, cancellationToken));
        var storages = await Task.WhenAll(storageTasks);

        return new GetStoragesWithRealtimeResponse
        {
            Storages = storages.Select(RealTimeStorageDto.Map) ?? [],
            Result = HandlerResponse.ResultType.Success
        };
    }
}
