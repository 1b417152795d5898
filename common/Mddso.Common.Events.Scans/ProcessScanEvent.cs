using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Asks the gateway to post-process a finished scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ProcessScanEvent() : EventBusInternalMessage
{
    public Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite Scan { get; init; }
}
