using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Settings.Teams;
/// <summary>
/// Update Teams Configuration.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class UpdateTeamsDto
{
    /// <summary>
    /// Name of this configuration.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Api Key.
    /// </summary>
    public string? ApiKey { get; init; }

    /// <summary>
    /// WebhookUrl.
    /// </summary>
    public string? WebhookUrl { get; init; }

    /// <summary>
    /// ProductAddress.
    /// </summary>
    public string? ProductAddress { get; init; }
}
