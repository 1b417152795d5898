namespace Mddso.Common.Events.Discovery;

/// <summary>
/// Type of a storage in message form: enum values travel as ints.
/// </summary>
[Serializable]
public sealed class StorageType
{
    public string? Name { get; init; }
    public int CategoryType { get; init; }
    public int ProtocolType { get; init; }
    public int VendorType { get; init; }
}
