/*
 * Builds the overview for one scan through two RPC round-trips over the event bus, both tagged
 * with the current tenant. The first fetches the scan by id, and the second fetches the storage
 * that scan points to. The scan is converted to a composite and passed with the deserialized
 * storage to the scan-result helper, and the first result it returns becomes the response. A
 * missing scan or a storage that cannot be obtained ends the call early with NotFound.
 */
using System.Text.Json;
using Mddso.Common.Events;
using Mddso.Common.Events.Scans.GetScan;
using Mddso.Common.Models;
using MediatR;
using Mddso.Common.RpcResponses;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Mediator.Scans.GetScans;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScanOverview;

public class GetScanOverviewQueryHandler: IRequestHandler<GetScanOverviewQueryRequest, GetScanOverviewQueryResponse>
{
    private IEventBusService _eventBusService;
    private IEventBusTenantProvider _tenantProvider;
    private IScanResultHelper _scanResultHelper;

    public GetScanOverviewQueryHandler(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, IScanResultHelper scanResultHelper)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _scanResultHelper = scanResultHelper;
    }

    public async Task<GetScanOverviewQueryResponse> Handle(GetScanOverviewQueryRequest request, CancellationToken cancellationToken)
    {
        // Checked before any bus traffic, so a request that is already cancelled publishes
        // nothing.
        cancellationToken.ThrowIfCancellationRequested();
        
        var scanResult = await _eventBusService.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
        {
            TenantId = _tenantProvider.TenantId,
            Filter = new GetScanEventFilter
            {
                ScanId = [request.Id]
            },
            QueryToCall = GetScanQueryToCall.GetScanQueries
        }, cancellationToken);
        
        // Scans may be null or empty, and either case leads to the NotFound branch below; only the
        // first match is used.
        var scan = scanResult.Scans?.FirstOrDefault();
        
        if (scan == null)
        {
            return new GetScanOverviewQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound, ResponseMessage = $"Could not find scan with Id: {request.Id}", ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }
        
        var scanComposite = global::Mddso.Common.Data.Composites.ScanCompositeBase.ConvertScanDtoToScanComposite(scan);

        // The storage id request is serialized to a JSON element and wrapped as a JsonObject to
        // form the message content.
        var message = new StorageDbQueryMessage  
        {  
            TenantId = _tenantProvider.TenantId, 
            DbQueryType = DbQueryType.GetStorageById,  
            Content = System.Text.Json.Nodes.JsonObject.Create(JsonSerializer.SerializeToElement(new GetStorageByIdRequest(scan.StorageId)))
        };

        var result = await _eventBusService.PublishRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(message, cancellationToken);
        jalridex.mdss.core.infrastructure.NewStorage? storage = null;
        
        // Any non-success RPC result leaves storage null, so a failed lookup reports the same
        // NotFound as a payload that deserializes to null.
        if (result.Result == jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success)
        {
            storage = JsonSerializer.Deserialize<jalridex.mdss.core.infrastructure.NewStorage>(result.Content);
        }
        
        if (storage == null)
        {
            return new GetScanOverviewQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound, ResponseMessage = $"Could not deserialize storage with scan ID: {request.Id}", ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        var getAllScanResult = await _scanResultHelper.GetStorageScanResults(storage, [scanComposite], cancellationToken);
        var scanResults = getAllScanResult.ScanResults;

        // ScanResults is null when the helper returns no results, yet the response still reports
        // Success.
        return new GetScanOverviewQueryResponse
        {
            Result = HandlerResponse.ResultType.Success, ResponseMessage = "All operations were successful", ResponseKey = "REST_API_MSG_SUCCESS",
            ScanResults = scanResults?.FirstOrDefault()
        };
    }
}
