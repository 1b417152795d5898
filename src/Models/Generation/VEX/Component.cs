using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A CycloneDX component: a package ("library") or the scanned target ("application").
/// </summary>
public sealed class Component
{
    /// <summary>
    /// Reference other BOM elements use to point at this component.
    /// </summary>
    [JsonPropertyName("bom-ref")]
    public string? BomRef { get; init; }

    [JsonPropertyName("type")]
    public string? Type { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("version")]
    public string? Version { get; init; }

    [JsonPropertyName("purl")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Purl { get; init; }

    [JsonPropertyName("licenses")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<LicenseWrapper>? Licenses { get; init; }
}
