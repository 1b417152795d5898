using Mddso.Common.Models;

namespace Mddso.Common.Events.Accounts.UpdateAccount;

/// <summary>
/// New state of an account; every field replaces the stored one.
/// </summary>
[Serializable]
public sealed class UpdateAccountInformation
{
    public string Name { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public VendorType? VendorType { get; init; }
    public string? Credentials { get; init; }
    public string? ContentOfCredentialsFile { get; init; }
    public IEnumerable<string>? StorageIds { get; init; }
    public bool AutoDiscovery { get; init; }
    public string? Description { get; init; }
    public string? GroupId { get; init; }
}
