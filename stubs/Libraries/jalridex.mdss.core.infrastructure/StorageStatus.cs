// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Status of a storage in message form: the status is an int (see <see cref="StorageStatusType"/>).
/// </summary>
[Serializable]
public class StorageStatus
{
    public string? Message { get; set; }
    public int StatusType { get; set; }
}
