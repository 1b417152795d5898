// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
using Mddso.Common.Models;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of a storage: its protocol, vendor and category.
/// </summary>
[Serializable]
public class NewStorageType
{
    public string? Name { get; set; }
    public CategoryType CategoryType { get; set; }
    public ProtocolType ProtocolType { get; set; }
    public VendorType VendorType { get; set; }
}
