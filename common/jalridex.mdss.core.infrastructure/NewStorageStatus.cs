// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ beside NewStorage, which uses product types (reference cycle from the library project).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Health of a storage with an optional explanation.
/// </summary>
[Serializable]
public class NewStorageStatus
{
    public StatusType StatusType { get; set; }
    public string? Message { get; set; }
}
