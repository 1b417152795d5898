using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Settings.Teams;

/// <summary>
/// Add Teams Configuration.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class AddTeamsDto
{
    /// <summary>
    /// Name of this configuration.
    /// </summary>
    public required string Name { get; set; }
    
    /// <summary>
    /// Api Key.
    /// </summary>
    public string ApiKey { get; init; } = string.Empty;

    /// <summary>
    /// WebhookUrl.
    /// </summary>
    public required string WebhookUrl { get; init; }

    /// <summary>
    /// ProductAddress
    /// </summary>
    public required string ProductAddress { get; init; }
}
