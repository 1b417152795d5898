/*
 * Updates a scan's additional properties in two steps. First it asks the event bus, through an RPC
 * carrying the current tenant, whether a scan with the given ID exists. Then it writes the new
 * properties through the scan repository. A missing scan, a write that touches no records, or any
 * exception all produce an error response instead of a thrown exception.
 */
using Mddso.Common.Events.Scans.GetScan;
using Mddso.Common.Data.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.eventbus.common;
namespace Jalridex.Mddso.Api.Mediator.Scans.UpdateScan;

public class UpdateScanCommandHandler : IRequestHandler<UpdateScanCommand, UpdateScanResponse>
{
    #region Private members

    private readonly IEventBusService _eventBusService;
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<UpdateScanCommandHandler> _logger;

    #endregion

    #region Constructors

    public UpdateScanCommandHandler(
        IEventBusService eventBusService, 
        IScanAdvancedRepository scanAdvancedRepository, 
        IEventBusTenantProvider tenantProvider,
        ILogger<UpdateScanCommandHandler> logger)
    {
        _eventBusService = eventBusService;
        _scanAdvancedRepository = scanAdvancedRepository;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    #endregion

    #region Public methods

    public async Task<UpdateScanResponse> Handle(UpdateScanCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Serves only as an existence check: the filter holds just the one requested ID, and
            // the returned scan is used for nothing beyond the null test below.
            var getScanEvent = await _eventBusService.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(
                new GetScanEvent
                {
                    TenantId = _tenantProvider.TenantId!,
                    Filter = new GetScanEventFilter 
                    {
                        ScanId = [request.ScanId]
                    },
                    QueryToCall = GetScanQueryToCall.SimpleGetAll
                },
                cancellationToken);

            var scan = getScanEvent.Scans?.FirstOrDefault();
            if (scan == null)
            {
                _logger.LogWarning("Scan with ID {ScanId} not found", request.ScanId);
                return UpdateScanResponse.Error($"Scan with ID {request.ScanId} not found");
            }

            // AdditionalProperties is forwarded as given, including null.
            var updatedRecords = await _scanAdvancedRepository.UpdateScanAdditionalProperties(
                request.ScanId,
                request.AdditionalProperties,
                cancellationToken);

            // The repository's count of updated records decides the outcome; zero is treated as
            // failure even though the lookup found the scan.
            if (updatedRecords > 0)
            {
                _logger.LogDebug("Successfully updated scan with ID {ScanId}", request.ScanId);
                return UpdateScanResponse.Successful();
            }
            else
            {
                return UpdateScanResponse.Error($"Error updating scan with ID: {request.ScanId}");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating scan with ID {ScanId}", request.ScanId);
            // Unlike the other error paths, this message includes the exception text.
            return UpdateScanResponse.Error($"Error updating scan: {ex.Message}");
        }
    }

    #endregion
}
