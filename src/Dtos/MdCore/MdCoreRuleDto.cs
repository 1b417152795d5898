using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.MdCore;

/// <summary>
/// A scan rule of a scan instance with the user agents that select it.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record MdCoreRuleDto
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("user_agents")]
    public IEnumerable<string> UserAgents { get; init; } = [];
}
