using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A CycloneDX dependency entry: a component's bom-ref and the refs it depends on.
/// </summary>
public sealed class VexDependency
{
    [JsonPropertyName("ref")]
    public string? Ref { get; set; }

    [JsonPropertyName("dependsOn")]
    public List<string> DependsOn { get; set; } = [];
}
