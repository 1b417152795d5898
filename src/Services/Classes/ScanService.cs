/*
 * Connects event-bus messages to scan processing once OnStarted has registered three handlers.
 * Process-scan and processed-file events become mediator requests, and their RpcResponse is
 * returned. Detailed-scan RPC requests are answered by querying the scanning instance that handled
 * the file. That path loads the file record, builds a URL from its stored instance address and
 * sends an HTTP GET, with the instance's API key when one exists. Lookup, transport and status
 * failures come back as RpcResponse results rather than exceptions.
 */
using System.Net;
using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Events.Scans;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Mediator.Scans.ProcessScan;
using Jalridex.Mddso.Api.Mediator.Scans.ProcessScannedFile;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Services.Classes;

public class ScanService(
        IEventBusService eventBusService, 
        IHttpClientFactory httpClientFactory, 
        IScanInstanceHelper scanInstanceHelper,
        IFileRepository fileRepository,
        IMediator mediator,
        ILogger<IScanService> logger)
    : IScanService
{
    private readonly IEventBusService _eventBus = eventBusService;
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IScanInstanceHelper _scanInstanceHelper = scanInstanceHelper;
    private readonly IFileRepository _fileRepository = fileRepository;
    private readonly IMediator _mediator = mediator;
    private readonly ILogger<IScanService> _logger = logger;

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBus.SubscribeToGetDetailedScanRpcEvent(GetDetailedScanRpcEventHandler, cancellationToken);
        await _eventBus.SubscribeToProcessScanEvent(HandleProcessScanEvent, cancellationToken);
        await _eventBus.SubscribeToProcessScannedFileEvent(HandleProcessScannedFileEvent, cancellationToken);
    }

    /// <summary>
    /// Returns the mediator's RpcResponse unchanged, so the event sender sees the request handler's
    /// result.
    /// </summary>
    private async Task<RpcResponse> HandleProcessScannedFileEvent(ProcessScannedFileEvent processFileEvent, CancellationToken cancellationToken)
    {
        var result = await _mediator.Send(new ProcessScannedFileRequest
        {
            Scan = processFileEvent.Scan,
            File = processFileEvent.File
        }, cancellationToken);
        return result;
    }

    private async Task<RpcResponse> HandleProcessScanEvent(ProcessScanEvent processScanEvent, CancellationToken cancellationToken)
    {
        var result = await _mediator.Send(new ProcessScanRequest { Scan = processScanEvent.Scan }, cancellationToken);
        return result;

    }

    private async Task<GetDetailedScanRpcResponse> GetDetailedScanRpcEventHandler(GetDetailedScanRpcEvent request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var file = await _fileRepository.GetById(request.FileId, cancellationToken);
        // An unknown file id ends the request with NOT_FOUND before any HTTP call is made.
        if (file is null)
        {
            return new GetDetailedScanRpcResponse
            {
                Result = RpcResponse.ResultType.NOT_FOUND,
                ResponseMessage = $"Could not find file with Id: {request.FileId}"
            };
        }

        var uriBuilder = new UriBuilder(file.MetaDefenderCoreUrl);
        var path = uriBuilder.Path.TrimEnd('/');
        path += $"/file/{request.DataId}";
        uriBuilder.Path = path;
        // Paging is sent only when both Size and First are set, for example size=10&first=0; if
        // either is missing, no query string is sent.
        uriBuilder.Query = request is { Size: not null, First: not null } ? $"size={request.Size}&first={request.First}" : null;
        var url = uriBuilder.Uri;

        // The factory hands out a new client on each call, so the API key header added below
        // applies only to this request.
        using var restClient = _httpClientFactory.CreateClient();
        var scanInstance = await _scanInstanceHelper.GetScanInstanceByUrl(file.MetaDefenderCoreUrl);

        if (!string.IsNullOrWhiteSpace(scanInstance.ApiKey))
        {
            restClient.DefaultRequestHeaders.Add("apikey", scanInstance.ApiKey);
        }
        else
        {
            // Without a key the request still goes out with no key header, and only a warning is
            // logged.
            _logger.LogWarning("Missing API key for the scan instance with the url: {Url}", scanInstance.Url);
        }

        HttpResponseMessage response;
        try
        {
            // Only HttpRequestException becomes a FAIL response; cancellation and other exceptions
            // propagate to the caller.
            response = await restClient.GetAsync(url.ToString(), cancellationToken);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception, "Unable to request {url}", url);

            return new GetDetailedScanRpcResponse
            {
                Result = RpcResponse.ResultType.FAIL,
                ResponseMessage = $"Error from external service: {exception.Message}"
            };
        }

        if (!response.IsSuccessStatusCode)
        {
            // Every non-success status reports FAIL: a 404 gets a fixed message, and any other
            // code is named in the message.
            var result = response.StatusCode == HttpStatusCode.NotFound
                ? new GetDetailedScanRpcResponse
                {
                    Result = RpcResponse.ResultType.FAIL,
                    ResponseMessage = "Unable to find a Workflow with the specified workflowId"
                }
                : new GetDetailedScanRpcResponse
                {
                    Result = RpcResponse.ResultType.FAIL,
                    ResponseMessage = $"Error ({response.StatusCode}) from external service"
                };

            return result;
        }

        // A successful body is read as CoreScanResultRest and returned with SUCCESS.
        var scanResultRest = await response.Content.ReadFromJsonAsync<CoreScanResultRest>(cancellationToken);

        return new GetDetailedScanRpcResponse
        {
            CoreScanResultRest = scanResultRest!,
            Result = RpcResponse.ResultType.SUCCESS
        };
    }
}
