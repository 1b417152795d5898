/*
 * Reads scan schedules for the current tenant by publishing database-query RPCs over the event
 * bus, and renames a workflow's schedules through the repository directly. Both read methods check
 * for cancellation before publishing and stamp the request with the tenant provider's id. A
 * missing schedule list becomes an empty result or null. The rename path logs a warning when the
 * repository reports no update.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Mdss;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;

namespace Jalridex.Mddso.Api.Extensions;

public class ScanScheduleExtension(
    ILogger<WorkflowsController> logger,
    IScanScheduleRepository scanScheduleRepository,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider) : IScanScheduleExtension
{
    private readonly ILogger<WorkflowsController> logger = logger;
    private readonly IScanScheduleRepository scanScheduleRepository = scanScheduleRepository;
    private readonly IEventBusService eventBusService = eventBusService;
    private readonly IEventBusTenantProvider tenantProvider = tenantProvider;

    /// <summary>
    /// Requests the GetByEventFilter query without setting a filter. A null list in the reply
    /// yields an empty array rather than null.
    /// </summary>
    public async Task<IEnumerable<ScheduledScanDto>> GetScanSchedules(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scanScheduleRpc = await this.eventBusService.PublishRpc<ScheduledScanDbQueryEvent, ScheduleScanDbQueryRpcResponse>(
                   new ScheduledScanDbQueryEvent
                   {
                       TenantId = this.tenantProvider.TenantId,
                       QueryToCall = GetScheduledScanQueryToCall.GetByEventFilter
                   },
                   cancellationToken);

        var scanSchedules = scanScheduleRpc.ScheduledScans;
        return scanSchedules ?? Array.Empty<ScheduledScanDto>();
    }

    /// <summary>
    /// Sends a GetById query with the single id wrapped in the filter's id list. Returns the first
    /// schedule in the reply, or null when the list is missing or empty.
    /// </summary>
    public async Task<ScheduledScanDto?> GetScheduledScanById(string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scanScheduleRpc = await this.eventBusService.PublishRpc<ScheduledScanDbQueryEvent, ScheduleScanDbQueryRpcResponse>(
                   new ScheduledScanDbQueryEvent
                   {
                       TenantId = this.tenantProvider.TenantId,
                       QueryToCall = GetScheduledScanQueryToCall.GetById,
                       Filter = new GetScheduledScanEventFilter
                       {
                           ScheduledScanId = [id]
                       }
                   },
                   cancellationToken);

        return scanScheduleRpc.ScheduledScans?.FirstOrDefault();
    }

    /// <summary>
    /// Passes the workflow's id and name to the repository. A false result is logged as a warning
    /// and still returned to the caller.
    /// </summary>
    public async Task<bool> UpdateWorkflowScheduleNames(Workflow workflow, CancellationToken cancellationToken)
    {
        var isUpdated = await this.scanScheduleRepository.UpdateWorkflowScheduleNames
            (workflow.Id, workflow.Name, cancellationToken);

        if (!isUpdated)
        {
            this.logger.LogWarning("Failed to update scan schedule names for workflow {WorkflowId}.", workflow.Id);
        }

        return isUpdated;
    }
}
