// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What every storage (connection) has: an id, a name and a type.
/// </summary>
[Serializable]
public class GenericStorage
{
    public string Id { get; set; }
    public string Name { get; set; }
    public NewStorageType StorageType { get; set; } = new();
}
