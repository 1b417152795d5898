using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.MdCore;

/// <summary>
/// One entry of a scan instance's <c>stat/engines</c> answer.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record MdCoreEngineDto
{
    /// <summary>
    /// Engine kind, e.g. "av", "dlp", "sbom".
    /// </summary>
    [JsonPropertyName("engine_type")]
    public string? EngineType { get; init; }

    /// <summary>
    /// Null when the engine does not report the flag.
    /// </summary>
    [JsonPropertyName("active")]
    public bool? Active { get; init; }

    /// <summary>
    /// Engine state, e.g. "active" or "production".
    /// </summary>
    [JsonPropertyName("state")]
    public string? State { get; init; }
}
