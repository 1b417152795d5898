/*
 * Reply types for scheduled scan RPC calls, extending RpcResponse with nullable results; unlike
 * most replies in this folder they carry no Serializable attribute.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;

public class CreateScheduledScanRpcResponse : RpcResponse
{
    public string? ScheduledScanId { get; set; }
}
public class RemoveScanSchedulesEventRpcResponse : RpcResponse
{
    public IEnumerable<string>? ScanScheduleIds { get; set; }
}

public class ScheduleScanDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<ScheduledScanDto>? ScheduledScans { get; init; }
}
