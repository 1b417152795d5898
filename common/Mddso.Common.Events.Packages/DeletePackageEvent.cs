using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to delete a package.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class DeletePackageEvent() : EventBusInternalMessage
{
    public string PackageId { get; init; }
}
