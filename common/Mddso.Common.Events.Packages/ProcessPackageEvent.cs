using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities.ExtendedEntities;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to extract the packages of one scanned file.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ProcessPackageEvent() : EventBusInternalMessage
{
    public Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite Scan { get; init; }
    public FileWithScanResult File { get; init; }
}
