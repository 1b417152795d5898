using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway for the CVEs of a package.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetPackageCvesEvent() : EventBusInternalMessage
{
    public string PackageId { get; init; }
}
