namespace Jalridex.Mddso.Api.Dtos.Settings.Lowside;

/// <summary>
/// Lowside Configuration Post Request Model.
/// </summary>
[Serializable]
public class CreateLowsideConfigurationDto
{
    /// <summary>
    /// Storage Id.
    /// </summary>
    public required string StorageId { get; init; }
}
