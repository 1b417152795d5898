using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans.GetScan;

/// <summary>
/// Asks the workflow manager for scans.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetScanEvent() : EventBusInternalMessage
{
    public GetScanEventFilter Filter { get; init; }
    public GetScanQueryToCall QueryToCall { get; init; }
}
