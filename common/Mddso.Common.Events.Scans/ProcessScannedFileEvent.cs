using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities.ExtendedEntities;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Asks the gateway to post-process one scanned file.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ProcessScannedFileEvent() : EventBusInternalMessage
{
    public Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite Scan { get; init; }
    public FileWithScanResult File { get; init; }
}
