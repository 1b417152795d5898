using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Connections;

/// <summary>
/// Asks the connections service of a protocol to try the given credentials against a storage.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class TestConnectionEvent() : EventBusInternalLogMessage
{
    public ProtocolType ProtocolType { get; init; }
    public string? Credentials { get; init; }
    public NewStorage? Service { get; init; }
}
