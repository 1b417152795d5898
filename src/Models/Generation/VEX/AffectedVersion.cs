using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A version of an affected component and its status ("affected", "unaffected" or "unknown").
/// </summary>
public sealed class AffectedVersion
{
    [JsonPropertyName("version")]
    public string? Version { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }
}
