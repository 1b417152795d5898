/*
 * Request to start a scan, derived from EventBusInternalLogMessage. Storage, workflow, schedule,
 * scan type and scan configuration are required and init-only. Name is optional and init-only,
 * while the last three strings keep public setters and can change after construction.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Scan.Type;

namespace Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;

[method: JsonConstructor]
[Serializable]
internal sealed class StartScanEvent() : EventBusInternalLogMessage
{
    public required string StorageId { get; init; }

    public required string WorkflowId { get; init; }

    public required string ScanScheduleId { get; init; }

    public required ScanTypeDto ScanType { get; init; }

    public required ScanConfigDto ScanConfigDto { get; init; }

    public string? Name { get; init; }

    public string? AdditionalProperties { get; set; }

    public string? MdssBaseUrl { get; set; }

    public string? ScanPartition { get; set; }
}
