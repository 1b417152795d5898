// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
using Mddso.Common.Models;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// An account (credential set) as the accounts service keeps it. Credentials is JSON text.
/// </summary>
[Serializable]
public class AccountDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? Credentials { get; set; }
    public ProtocolType ProtocolType { get; set; }
    public int? VendorType { get; set; }
    public bool AutoDiscovery { get; set; }
    public IEnumerable<string>? StorageIds { get; set; }
    public string? GroupId { get; set; }
}
