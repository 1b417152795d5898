using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// Maps a lowside storage (known by name) to the highside storage that receives its transfers
/// (table <c>highside_configurations</c>, one row per highside storage).
/// </summary>
public class HighsideConfiguration
{
    public string Id { get; set; } = Guid.CreateVersion7().ToString();

    /// <summary>
    /// The highside (target) storage.
    /// </summary>
    public string StorageId { get; set; } = string.Empty;

    public string StorageName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the storage on the lowside, as sent in the peer's notifications and file streams.
    /// </summary>
    public string LowsideStorageName { get; set; } = string.Empty;

    public ProtocolType LowsideProtocolType { get; set; }

    /// <summary>
    /// False once the lowside storage changed or the target storage was deleted.
    /// </summary>
    public bool Valid { get; set; } = true;

    public string? TenantId { get; set; }
}
