using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Asks the gateway for the engine result of one scanned file (optionally one page of it).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetDetailedScanRpcEvent() : EventBusInternalMessage
{
    public string FileId { get; init; }
    public string DataId { get; init; }
    public long? Size { get; init; }
    public long? First { get; init; }
}
