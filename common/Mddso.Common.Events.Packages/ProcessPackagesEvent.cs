using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to extract the packages of a finished scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ProcessPackagesEvent() : EventBusInternalMessage
{
    public Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite Scan { get; init; }
}
