// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A storage (connection) as the storage service keeps it.
/// </summary>
[Serializable]
public class NewStorage : GenericStorage
{
    public string? AccountId { get; set; }
    public string? GroupId { get; set; }
    public string? Source { get; set; }
    /// <summary>
    /// JSON text of the storage's functionality settings.
    /// </summary>
    public string? StorageFunctionality { get; set; }
    public string? WorkflowId { get; set; }
    public NewStorageStatus StorageStatus { get; set; } = new();
}
