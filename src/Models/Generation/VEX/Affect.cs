using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A component a vulnerability affects, by bom-ref, with the affected versions.
/// </summary>
public sealed class Affect
{
    [JsonPropertyName("ref")]
    public string? Ref { get; init; }

    [JsonPropertyName("versions")]
    public List<AffectedVersion> Versions { get; init; } = [];
}
