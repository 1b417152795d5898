using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway to drop one place (connection/repository/reference) a package was seen in.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class DeletePackageReferenceEvent() : EventBusInternalMessage
{
    public string PackageId { get; init; }
    public string Connection { get; init; }
    public string Repository { get; init; }
    public string Reference { get; init; }
}
