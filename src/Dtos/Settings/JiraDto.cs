using System.Diagnostics.CodeAnalysis;


namespace Jalridex.Mddso.Api.Dtos.Settings;

/// <summary>
/// Jira Configuration.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class JiraDto
{
    /// <summary>
    /// Name used to identify this configuration.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Api Key.
    /// </summary>
    public string ApiKey { get; set; }

    /// <summary>
    /// BaseAddress.
    /// </summary>
    public string BaseAddress { get; set; }

    /// <summary>
    /// ProductAddress.
    /// </summary>
    public string ProductAddress { get; set; }
    
    /// <summary>
    /// Username.
    /// </summary>
    public string Username { get; set; }
}
