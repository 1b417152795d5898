namespace Jalridex.Mddso.Api.Dtos.Settings.Lowside;

/// <summary>
/// Lowside Configuration Put Request Model.
/// </summary>
[Serializable]
public class UpdateLowsideConfigurationDto
{
    /// <summary>
    /// Storage Id.
    /// </summary>
    public string? StorageId { get; init; }
}
