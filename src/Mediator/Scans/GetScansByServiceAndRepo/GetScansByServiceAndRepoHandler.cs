/*
 * Answers a request for one repository's scans within one service. The handler first checks that
 * the service's storage exists. It then reads every stored scan of that storage and narrows them
 * in memory to the requested repository, minus the ignored scan types. The remaining scans go with
 * the storage to the scan result helper, whose outcome becomes the response. A missing storage or
 * an empty selection returns NotFound without calling the helper, and failures other than
 * cancellation are logged and answered with InternalError.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Classes;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScansByServiceAndRepo;

/// <summary>
/// Reads the scans stored for the service, keeps those of the repository (minus the ignored scan
/// types) and builds their results with the service's details.
/// </summary>
public sealed class GetScansByServiceAndRepoHandler : IRequestHandler<GetScansByServiceAndRepoRequest, GetScansByServiceAndRepoResponse>
{
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IStorageClient _storageClient;
    private readonly IScanResultHelper _scanResultHelper;
    private readonly ILogger<GetScansByServiceAndRepoHandler> _logger;

    public GetScansByServiceAndRepoHandler(IScanAdvancedRepository scanAdvancedRepository, IStorageClient storageClient,
        IScanResultHelper scanResultHelper, ILogger<GetScansByServiceAndRepoHandler> logger)
    {
        _scanAdvancedRepository = scanAdvancedRepository;
        _storageClient = storageClient;
        _scanResultHelper = scanResultHelper;
        _logger = logger;
    }

    public async Task<GetScansByServiceAndRepoResponse> Handle(GetScansByServiceAndRepoRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var storage = await _storageClient.GetStorageInfo(request.ServiceId, cancellationToken);
            // A null storage info is taken as an unknown service, and no scan query is made in
            // that case.
            if (storage is null)
            {
                return new GetScansByServiceAndRepoResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = $"Service {request.ServiceId} not found."
                };
            }

            // The storage id is the only filter sent to the repository, so every scan of the
            // service is read and the repository and scan-type selection happen in memory below.
            var serviceIdFilter = _scanAdvancedRepository.CreateCustomFilter(_scanAdvancedRepository.StorageIdFieldName, request.ServiceId);
            var filters = _scanAdvancedRepository.AddCustomFilter(null, serviceIdFilter);
            var scans = await _scanAdvancedRepository.GetScansByCustomFilters(filters, cancellationToken);

            // A scan without extended properties yields null for its repository id, which never
            // equals the required RepositoryId, so that scan is dropped; with IgnoredScanTypes
            // empty, scans of every type are kept.
            var repositoryScans = scans
                .Where(scan => scan.ScanExtProps?.RepositoryId == request.RepositoryId
                               && !request.IgnoredScanTypes.Contains(scan.ScanType))
                .ToList();

            // Covers both a service with no scans and one whose scans all belong to other
            // repositories or to ignored types.
            if (repositoryScans.Count == 0)
            {
                return new GetScansByServiceAndRepoResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = $"No scans found for repository {request.RepositoryId} of service {request.ServiceId}."
                };
            }

            var results = await _scanResultHelper.GetStorageScanResults(storage, repositoryScans, cancellationToken);
            // Result, key and message come straight from the helper, so a helper failure still
            // surfaces here; a null result list becomes empty to keep ScanResults non-null.
            return new GetScansByServiceAndRepoResponse
            {
                Result = results.Result,
                ResponseKey = results.ResponseKey,
                ResponseMessage = results.ResponseMessage,
                ScanResults = results.ScanResults?.ToList() ?? []
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The catch filter lets OperationCanceledException pass to the caller, so only other
            // failures reach this log and the InternalError answer.
            _logger.LogError(ex, "Failed to list scans of repository {RepositoryId} of service {ServiceId}", request.RepositoryId, request.ServiceId);
            return new GetScansByServiceAndRepoResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred while fetching the scans of the repository."
            };
        }
    }
}
