using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the workflow manager to create a real-time (RTP) scan for one repository (ScanPartition). AdditionalProperties is JSON text.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class CreateRtpScanEvent() : EventBusInternalLogMessage
{
    public string WorkflowId { get; init; }
    public string StorageId { get; init; }
    public string? ScanPartition { get; init; }
    public string? AdditionalProperties { get; init; }
}
