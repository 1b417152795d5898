/*
 * Lists the stored services other than the one named DefaultStorage, with details and real-time
 * protection status for each. Storage records come from the storage client and are optionally
 * narrowed to the requested protocol types. Each remaining NewStorage is then expanded through the
 * service helper and given a real-time status in FillRtpStatus. A failure for one service is
 * logged and collected into the status message, so the other services are still returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using Mddso.Common.Services.Classes;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.RTP;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Mediator.RTP.GetRealTimeScansForStorage;
using Jalridex.Mddso.Api.Mediator.RTP.GetStoragesWithRealTime;

namespace Jalridex.Mddso.Api.Mediator.Service.GetServices;

/// <summary>
/// Handles the query to retrieve multiple storages with their details. 
/// </summary>
public class GetServicesQueryHandler : IRequestHandler<GetServicesQuery, GetServicesDto>
{
    private readonly IServiceHelper _serviceHelper;
    
    private readonly IStorageClient _storageClient;
    
    private readonly IMediator _mediator;
    
    private readonly ILogger<GetServicesQueryHandler> _logger;
    
    public GetServicesQueryHandler(IServiceHelper serviceHelper, IStorageClient storageClient, IMediator mediator, ILogger<GetServicesQueryHandler> logger)
    {
        _serviceHelper = serviceHelper;
        _storageClient = storageClient;
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<GetServicesDto> Handle(GetServicesQuery request, CancellationToken cancellationToken)
    {
        // A null result from the client is thrown as an exception, unlike an empty list, which
        // returns normally below.
        var storageInfos = await _storageClient.GetStoragesInfo(cancellationToken) 
            ?? throw new ServiceContentLoaderException("Failed to obtain storage information's via RPC"); 
        storageInfos = storageInfos?.Where(s => s?.Name is not "DefaultStorage");
        var servicesList = storageInfos.ToList();

        if (servicesList.Count == 0)
        {
            // no storages, returned info
            _logger.LogInformation("No storages found, returning empty result");
            return new GetServicesDto()
            {
                ServiceDtos = Array.Empty<GetServiceDto>(),
                StatusMessage = "No storages found, returning empty result",
            };
        }

        // Request types are cast to StorageProtocolType; an empty Types list applies no protocol
        // filter.
        var typesAsStorageProtocolTypes = request.Types.Select(e => (StorageProtocolType)e).ToImmutableList();
        if (!typesAsStorageProtocolTypes.IsEmpty)
        {
            // Null entries are removed only here; without a filter they are dropped later by
            // OfType.
            servicesList.RemoveAll(e => e is null || !typesAsStorageProtocolTypes.Contains(e.StorageType.ProtocolType));
        }
        
        // IDs of storages that have real-time protection, fetched once and reused for every
        // service in the loop.
        var storagesWithRealTime = (await _mediator.Send(new GetStoragesWithRealtimeQuery(), cancellationToken)).Storages
            .Select(s => s?.Id)
            .ToHashSet() ?? new HashSet<string?>();

        IList<string> errorList = new List<string>();
        IList<GetServiceDto> allServices = new List<GetServiceDto>();
        // OfType skips null entries and any storage record that is not a NewStorage.
        foreach (var service in servicesList.OfType<NewStorage>())
        {
            try
            {
                var serviceDetails = await _serviceHelper.GetService(service, request.IncludeContent, includeAllRepositories: false,
                    cancellationToken: cancellationToken) 
                    ?? throw new ServiceContentLoaderException("Unexpected null service details received!"); 

                await FillRtpStatus(storagesWithRealTime, service, serviceDetails);

                allServices.Add(serviceDetails);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to retrieve service with ID: {_serviceId}, Name: {_serviceName}, Vendor: {_serviceVendor}. Error: {_errorMessage}",
                    service.Id, service.Name, service.StorageType.VendorType, ex.Message);
                // Each failure adds one line to the status message: two failures give two lines
                // joined by Environment.NewLine, and no failures leave the message null.
                errorList.Add($"Failed to retrieve {service.StorageType.VendorType} service '{service.Name}'. Error: {ex.Message}");
            }
        }
        
        // Fill the DTO response object
        var result = new GetServicesDto()
        {
            ServiceDtos = allServices,
            StatusMessage = errorList.Count > 0 ? string.Join(Environment.NewLine, errorList) : null,
        };

        return result;
    }

    /// <summary>
    /// Sets RealTimeStatus to Disabled unless the storage is in the real-time set and all of its
    /// scans are Running or Idle. A null result, null Scans or an empty scan list count as Enabled,
    /// because All over no items is true and the null fallback is true.
    /// </summary>
    private async Task FillRtpStatus(HashSet<string?> storagesWithRealTime, NewStorage service, GetServiceDto serviceDetails)
    {
        var status = ServiceRealTimeProtectionStatus.Disabled;
        if (storagesWithRealTime.Contains(service.Id))
        {
            {
                var realTimeScanResult = await _mediator.Send(new GetRealTimeScansForStorageQuery { StorageId = service.Id });
                status = (realTimeScanResult?.Scans?
                    .All(s => s.ScanningState is ScanningState.Running or ScanningState.Idle) ?? true)
                    ? ServiceRealTimeProtectionStatus.Enabled
                    : ServiceRealTimeProtectionStatus.Disabled;
            }
        }

        serviceDetails.RealTimeStatus = status;
    }
}
