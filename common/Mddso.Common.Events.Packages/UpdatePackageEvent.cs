using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to replace a stored package.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class UpdatePackageEvent() : EventBusInternalMessage
{
    public string PackageId { get; init; }
    public Package UpdatedPackage { get; init; }
}
