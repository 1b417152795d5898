namespace Jalridex.Mddso.Api.Dtos.Settings.Highside;

/// <summary>
/// Highside Configuration Post Request Model.
/// </summary>
[Serializable]
public class CreateHighsideConfigurationDto
{
    /// <summary>
    /// Storage Id.
    /// </summary>
    public required string StorageId { get; init; }

    /// <summary>
    /// Notification Id.
    /// </summary>
    public required string NotificationId { get; init; }
}
