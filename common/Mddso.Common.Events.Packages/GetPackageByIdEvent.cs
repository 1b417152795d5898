using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway for one package.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetPackageByIdEvent() : EventBusInternalMessage
{
    public string PackageId { get; init; }
}
