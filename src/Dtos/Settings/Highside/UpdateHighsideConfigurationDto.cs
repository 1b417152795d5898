namespace Jalridex.Mddso.Api.Dtos.Settings.Highside;

/// <summary>
/// Nullable checks are switched off here, so a request body that omits a field leaves it null
/// rather than being rejected at compile time.
/// </summary>
[Serializable]
public class UpdateHighsideConfigurationDto
{
    #nullable disable
    /// <summary>
    /// The id of the storage to map to
    /// </summary>
    public string StorageId { get; init; }
    /// <summary>
    /// The name of the storage to map to
    /// </summary>
    public string StorageName { get; init; }
    /// <summary>
    /// The name of the lowside storage
    /// </summary>
    public string LowsideStorageName { get; init; }
    #nullable restore
}
