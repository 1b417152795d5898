/*
 * Reads one page of cross-domain log records and turns them into DTOs that carry details of the
 * storage each record refers to. The handler fills in a default sort, asks the repository only for
 * records that have a lowside repository name, then looks up every distinct storage id
 * concurrently through IStorageClient and IServiceHelper. Each record is mapped to a
 * CrossDomainLogDto holding its storage DTO, or null when the lookup produced none. The paging
 * flags come from the repository page and the requested page number.
 */
using System.Linq.Expressions;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Dtos.CrossDomain;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models.Pagination;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;

public class GetCrossDomainLogsQueryHandler : IRequestHandler<GetCrossDomainLogsQuery, GetCrossDomainLogsQueryResponse>
{
    private readonly ICrossDomainLogRepository _crossDomainLogRepository;
    private readonly IServiceHelper _serviceHelper;
    private readonly IStorageClient _storageClient;
    private readonly ILogger<GetCrossDomainLogsQueryHandler> _logger;

    public GetCrossDomainLogsQueryHandler(
        ICrossDomainLogRepository crossDomainLogRepository,
        IServiceHelper serviceHelper,
        IStorageClient storageClient,
        ILogger<GetCrossDomainLogsQueryHandler> logger)
    {
        _crossDomainLogRepository = crossDomainLogRepository;
        _serviceHelper = serviceHelper;
        _storageClient = storageClient;
        _logger = logger;
    }

    public async Task<GetCrossDomainLogsQueryResponse> Handle(
        GetCrossDomainLogsQuery request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // When the caller gave no options or no sort column, the records come back newest first by
        // Timestamp.
        var options = EnsureDefaultSort(request.Options);

        // The cast fixes the lambda as an Expression, so GetByPredicate receives an expression
        // tree rather than a delegate.
        var logsPage = await _crossDomainLogRepository.GetByPredicate(
            (Expression<Func<CrossDomainLog, bool>>)(l => l.LowsideRepositoryName != null),
            options,
            cancellationToken);

        var logs = logsPage.Items.ToList();

        // Distinct makes each storage get fetched once even when many records share it; for
        // example, 20 records spread over 3 storages cause 3 lookups, not 20.
        var storageMap = await FetchStorageDtosAsync(logs.Select(l => l.StorageId).Distinct(), cancellationToken);

        var logDtos = logs
            .Select(l => new CrossDomainLogDto
            {
                Id = l.Id,
                TransmissionId = l.TransmissionId,
                StorageId = l.StorageId,
                StorageName = l.StorageName,
                Step = l.Step,
                Status = l.Status,
                Timestamp = l.Timestamp,
                Storage = storageMap.GetValueOrDefault(l.StorageId),
                LowsideRepositoryName = l.LowsideRepositoryName,
                HighsideRepositoryName = l.HighsideRepositoryName,
                Reference = l.Reference,
                ErrorMessage = l.ExceptionMessage
            })
            .ToList();

        _logger.LogInformation("Retrieved {Count} cross-domain log entries.", logDtos.Count);

        return new GetCrossDomainLogsQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            Logs = logDtos,
            HasNextPage = logsPage.HasMoreItems,
            HasPreviousPage = options?.Page > 0
        };
    }

    /// <summary>
    /// Returns the given options untouched when a sort column is set. Otherwise the with copy keeps
    /// Page and PageSize and replaces only the sort column and direction.
    /// </summary>
    private static QueryOptions EnsureDefaultSort(QueryOptions? options)
    {
        if (options == null)
            return new QueryOptions(
                Page: 0,
                PageSize: QueryOptions.DefaultPageSize,
                SortBy: nameof(CrossDomainLog.Timestamp),
                SortOrder: SortOrder.Descending);
        // An empty SortBy is treated the same as a null one.
        if (string.IsNullOrEmpty(options.SortBy))
            return options with { SortBy = nameof(CrossDomainLog.Timestamp), SortOrder = SortOrder.Descending };
        return options;
    }

    private async Task<Dictionary<string, GetServiceDto?>> FetchStorageDtosAsync(
        IEnumerable<string> storageIds,
        CancellationToken cancellationToken)
    {
        // All storage lookups run at once; if any of them throws, awaiting WhenAll rethrows and
        // the whole query fails.
        var storages = await Task.WhenAll(
            storageIds.Select(id => _storageClient.GetStorageInfo(id, cancellationToken)));

        var dtos = await Task.WhenAll(
            storages
                .OfType<NewStorage>()
                .Select(s => _serviceHelper.GetService(s, withContent: false, includeAllRepositories: false, cancellationToken: cancellationToken)));

        // Keys are each service DTO's own Id, not the storage id that was requested, so a log
        // record finds its storage only when the two match.
        return dtos
            .Where(d => d is not null)
            .ToDictionary(d => d!.Id!, d => (GetServiceDto?)d);
    }
}
