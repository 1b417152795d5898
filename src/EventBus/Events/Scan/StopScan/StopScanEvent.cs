using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Scan.StopScan;

/// <summary>
/// Request to stop the running scan whose id is given here.
/// </summary>
[method: JsonConstructor]
[Serializable]
internal sealed class StopScanEvent() : EventBusInternalLogMessage
{
    public required string ScanId { get; init; }
}
