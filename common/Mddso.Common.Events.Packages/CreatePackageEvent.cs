using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to store a package.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class CreatePackageEvent() : EventBusInternalMessage
{
    public Package Package { get; init; }
}
