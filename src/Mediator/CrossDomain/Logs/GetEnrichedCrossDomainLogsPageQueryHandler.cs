/*
 * Builds the page of transfer log entries returned to callers by sending the base logs query
 * through ISender. For entries whose step and status could still be in flight, it asks the
 * transfer tracker for live byte counts. Entries are mapped concurrently, and the base query's
 * paging flags are passed through unchanged. An entry is marked Ongoing only when the tracker
 * returns a status for its transmission id; otherwise its byte counts stay zero.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Dtos.CrossDomain;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.core.infrastructure;
using System.Linq.Expressions;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;

/// <summary>
/// Handles <see cref="GetEnrichedCrossDomainLogsPageQuery"/> by:
/// 1. Sending the base <see cref="GetCrossDomainLogsQuery"/> via MediatR (repository + storage enrichment).
/// 2. Mapping each <see cref="CrossDomainLogDto"/> to a <see cref="CrossDomainLogEntryDto"/>.
/// 3. Enriching ongoing transfers with live progress from the transfer tracker.
/// </summary>
public class GetEnrichedCrossDomainLogsPageQueryHandler(
    ISender sender,
    ICrossDomainTransferTracker transferTracker)
    : IRequestHandler<GetEnrichedCrossDomainLogsPageQuery, CrossDomainLogsPageDto>
{
    private readonly ISender _sender = sender;
    private readonly ICrossDomainTransferTracker _transferTracker = transferTracker;

    public async Task<CrossDomainLogsPageDto> Handle(
        GetEnrichedCrossDomainLogsPageQuery request,
        CancellationToken cancellationToken)
    {
        // No sort column is set here, so the order depends on the QueryOptions defaults together
        // with the base handler's fallback to newest first by Timestamp.
        var logsResponse = await _sender.Send(
            new GetCrossDomainLogsQuery
            {
                Options = new QueryOptions(
                    Page: request.Page,
                    PageSize: request.PageSize),
            },
            cancellationToken);

        // Task.WhenAll returns results in input order, so entries keep the repository's order even
        // though tracker lookups may finish in any order.
        var entries = await Task.WhenAll(
            logsResponse.Logs.Select(l => MapEntry(l, cancellationToken)));

        return new CrossDomainLogsPageDto
        {
            Logs = entries ?? [],
            HasNextPage = logsResponse.HasNextPage,
            HasPreviousPage = logsResponse.HasPreviousPage
        };
    }

    private async Task<CrossDomainLogEntryDto> MapEntry(
        CrossDomainLogDto log,
        CancellationToken cancellationToken)
    {
        // The stored step and status act as a cheap pre-filter; the tracker lookup below decides
        // whether the entry is really ongoing.
        var mayBeOngoing = IsOngoing(log.Step, log.Status);

        long bytesDone = 0;
        long bytesTotal = 0;
        var ongoing = false;

        if (mayBeOngoing)
        {
            var transmission = await _transferTracker.GetStatus(log.TransmissionId, cancellationToken);
            if (transmission != null)
            {
                ongoing = true;
                var weHaveSenderSide = transmission.ChunksDone > 0;
                // For example, with CloneBytesTotal 100, Size 50, ChunkSize 20, ChunksDone 3 and
                // CloneBytesDone 100: bytesDone is 100 + min(60, 50) = 150. Because chunks are
                // done, bytesTotal is 100 + 50 = 150.
                var cloneSenderDone = transmission.CloneBytesTotal + transmission.Size;

                // Math.Min caps the chunk bytes at Size, because the last chunk counted as full
                // can run past the end of the data.
                bytesDone = transmission.CloneBytesDone
                            + Math.Min(
                                transmission.ChunksDone * transmission.ChunkSize,
                                transmission.Size);
                // With ChunksDone at 0 the total is doubled; in the example above, 150 would
                // become 300 while bytesDone only counts CloneBytesDone.
                bytesTotal = weHaveSenderSide
                    ? cloneSenderDone
                    : cloneSenderDone * 2;
            }
        }

        return new CrossDomainLogEntryDto
        {
            TransmissionId = log.TransmissionId,
            HighsideConnection = log.Storage?.Name ?? log.StorageName,
            LowsideConnection = log.Storage?.Name ?? log.StorageName,
            LowsideRepository = log.LowsideRepositoryName,
            LowsideReference = log.Reference,
            Steps = log.Step.BuildSteps(log.Status),
            Step = log.Step,
            Status = log.Status,
            Timestamp = log.Timestamp,
            BytesDone = bytesDone,
            BytesTotal = bytesTotal,
            Error = log.ErrorMessage,
            Ongoing = ongoing
        };
    }

    /// <summary>
    /// Only two cases count as not ongoing: a Success status, and a Failed status at either waiting
    /// step. A Failed status at any other step still leads to a tracker lookup.
    /// </summary>
    static bool IsOngoing(CrossDomainLogStep step, CrossDomainLogStatus status)
    {
        var notOngoing = status == CrossDomainLogStatus.Success
                         || ((step == CrossDomainLogStep.WaitingForRepositoryCreation
                              || step == CrossDomainLogStep.WaitingForRepositoryCloneCompletion)
                             && status == CrossDomainLogStatus.Failed);
        return !notOngoing;
    }
}
