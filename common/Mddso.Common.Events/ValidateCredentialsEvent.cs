using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Asks a storage service to check (and normalise) credentials; Credentials is JSON text.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ValidateCredentialsEvent() : EventBusInternalMessage
{
    public string? Credentials { get; init; }
}
