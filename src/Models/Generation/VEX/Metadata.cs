using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// CycloneDX metadata: when the BOM was made, by which tools, and what it describes.
/// </summary>
public sealed class Metadata
{
    /// <summary>
    /// UTC time as "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    [JsonPropertyName("timestamp")]
    public string? Timestamp { get; set; }

    [JsonPropertyName("tools")]
    public List<Tool> Tools { get; set; } = [];

    /// <summary>
    /// The scanned repository (or scan) the BOM describes.
    /// </summary>
    [JsonPropertyName("component")]
    public Component? Component { get; set; }
}
