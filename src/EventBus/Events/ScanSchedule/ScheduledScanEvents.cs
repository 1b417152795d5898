/*
 * Request messages for creating, deleting and querying scheduled scans and for
 * ScheduleJobToSchedulerEvent, all extending EventBusInternalMessage.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;

[Serializable]
public sealed class CreateScheduledScanEvent : EventBusInternalMessage
{
    public required ScheduledScanDto ScheduledScanDto { get; set; }
}

[Serializable]
public sealed class DeleteScheduledScanEvent : EventBusInternalMessage
{
    public required IEnumerable<string> ScheduledScanIds { get; set; }
}

[Serializable]
internal sealed class ScheduledScanDbQueryEvent : EventBusInternalMessage
{
    public GetScheduledScanEventFilter? Filter { get; init; }
    /// <summary>
    /// Being required, the property must still be set in every object initializer, so the
    /// GetByEventFilter default is replaced by whatever that initializer assigns.
    /// </summary>
    public required GetScheduledScanQueryToCall QueryToCall { get; init; } = GetScheduledScanQueryToCall.GetByEventFilter;
}

[Serializable]
internal class GetScheduledScanEventFilter
{
    /// <summary>
    /// Holds a sequence of ids; all three criteria are nullable, so any of them can be left out.
    /// </summary>
    public IEnumerable<string>? ScheduledScanId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageId { get; init; }
}

[Serializable]
public sealed class ScheduleJobToSchedulerEvent : EventBusInternalMessage
{
    public required string ScanScheduleId { get; set;}
}
