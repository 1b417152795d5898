/*
 * Answers a request for the latest scan results of a service. It looks up the service's storage
 * and reads every stored scan of that storage. The scan result helper builds results for all of
 * them and then keeps the latest ones that match the requested scan properties. An unknown service
 * or a service without scans returns NotFound before any results are built, and failures other
 * than cancellation are logged and answered with InternalError.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetServiceLastScan;

/// <summary>
/// Reads the scans stored for the service, builds their results and keeps the latest ones that
/// match the requested scan properties.
/// </summary>
public sealed class GetServiceLastScanQueryHandler : IRequestHandler<GetServiceLastScanQueryRequest, GetServiceLastScanQueryResponse>
{
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IStorageClient _storageClient;
    private readonly IScanResultHelper _scanResultHelper;
    private readonly ILogger<GetServiceLastScanQueryHandler> _logger;

    public GetServiceLastScanQueryHandler(IScanAdvancedRepository scanAdvancedRepository, IStorageClient storageClient,
        IScanResultHelper scanResultHelper, ILogger<GetServiceLastScanQueryHandler> logger)
    {
        _scanAdvancedRepository = scanAdvancedRepository;
        _storageClient = storageClient;
        _scanResultHelper = scanResultHelper;
        _logger = logger;
    }

    public async Task<GetServiceLastScanQueryResponse> Handle(GetServiceLastScanQueryRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var storage = await _storageClient.GetStorageInfo(request.ServiceId, cancellationToken);
            if (storage is null)
            {
                return new GetServiceLastScanQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = $"Service {request.ServiceId} not found."
                };
            }

            var serviceIdFilter = _scanAdvancedRepository.CreateCustomFilter(_scanAdvancedRepository.StorageIdFieldName, request.ServiceId);
            var filters = _scanAdvancedRepository.AddCustomFilter(null, serviceIdFilter);
            var scans = await _scanAdvancedRepository.GetScansByCustomFilters(filters, cancellationToken);
            // No scans is still NotFound, but with the success response key, unlike the
            // unknown-service case above, which uses the error key.
            if (scans.Count == 0)
            {
                return new GetServiceLastScanQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = $"No scans found for service {request.ServiceId}."
                };
            }

            // Results are built for every scan of the service; the selection by scan properties
            // happens only afterwards, on those results.
            var results = await _scanResultHelper.GetStorageScanResults(storage, scans, cancellationToken);
            // A null result list is replaced by an empty one so the latest-scan selection always
            // gets a sequence; Result and key still come from the helper, so a helper error is
            // reported together with whatever latest results were selected.
            var latest = _scanResultHelper.GetLatestScans(results.ScanResults ?? [], request.ScanProperties).ToList();
            return new GetServiceLastScanQueryResponse
            {
                Result = results.Result,
                ResponseKey = results.ResponseKey,
                ResponseMessage = results.ResponseMessage,
                ScanResults = latest
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // OperationCanceledException is excluded by the catch filter and propagates, so
            // cancellation is not reported as an error here.
            _logger.LogError(ex, "Failed to list the latest scans of service {ServiceId}", request.ServiceId);
            return new GetServiceLastScanQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred while fetching the latest scans of the service."
            };
        }
    }
}
