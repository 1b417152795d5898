using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// A CycloneDX 1.5 BOM with VEX data: the scanned target, its components (packages), their
/// dependencies and the vulnerabilities that affect them. Property names follow the CycloneDX JSON
/// format.
/// </summary>
public sealed class Bom
{
    [JsonPropertyName("bomFormat")]
    public string BomFormat { get; } = "CycloneDX";

    [JsonPropertyName("specVersion")]
    public string SpecVersion { get; } = "1.5";

    /// <summary>
    /// A new URN for every BOM built.
    /// </summary>
    [JsonPropertyName("serialNumber")]
    public string SerialNumber { get; init; } = $"urn:uuid:{Guid.NewGuid()}";

    [JsonPropertyName("version")]
    public int Version { get; init; } = 1;

    [JsonPropertyName("metadata")]
    public Metadata? Metadata { get; init; }

    [JsonPropertyName("components")]
    public List<Component> Components { get; init; } = [];

    [JsonPropertyName("dependencies")]
    public List<VexDependency> Dependencies { get; init; } = [];

    [JsonPropertyName("vulnerabilities")]
    public List<Vulnerability> Vulnerabilities { get; init; } = [];
}
