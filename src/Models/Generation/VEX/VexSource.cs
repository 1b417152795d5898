using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// Where a vulnerability or one of its ratings comes from (e.g. "NVD").
/// </summary>
public sealed class VexSource
{
    [JsonPropertyName("name")]
    public string? Name { get; init; }
}
