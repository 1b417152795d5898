using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Settings.Lowside;

/// <summary>
/// Lowside Configuration Get Response.
/// </summary>
[Serializable]
public class LowsideConfigurationDto
{
    /// <summary>
    /// Id of the Lowside Configuration.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Id of the Storage.
    /// </summary>
    public required string StorageId { get; init; }

    /// <summary>
    /// Name of the Storage.
    /// </summary>
    public required string StorageName { get; init; }

    /// <summary>
    /// Protocol Type.
    /// </summary>
    public required ProtocolType ProtocolType { get; init; }

    /// <summary>
    /// Are the credentials valid.
    /// </summary>
    public required bool Valid { get; init; }
}
