using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A licence of a component, named by its licence id.
/// </summary>
public sealed class VexLicense
{
    [JsonPropertyName("name")]
    public string? Name { get; init; }
}
