namespace Mddso.Common.Events;

/// <summary>
/// A storage as handed to a discovery run: its name, type and (protocol-specific) credentials.
/// </summary>
[Serializable]
public class DiscoveryStorageMessage
{
    public string? Name { get; init; }
    public StorageTypeMessage StorageType { get; init; } = new();
}
