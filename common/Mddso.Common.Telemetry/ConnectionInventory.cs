namespace Mddso.Common.Telemetry;

/// <summary>
/// One connection of the inventory: its id, protocol category and repository count.
/// </summary>
public sealed class ConnectionInventory
{
    public string ConnectionId { get; init; } = string.Empty;

    public string Category { get; init; } = string.Empty;

    public int RepositoryCount { get; init; }
}
