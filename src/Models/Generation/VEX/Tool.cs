using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// The tool that produced the BOM: this product, at the version of the running gateway.
/// </summary>
public sealed class Tool
{
    [JsonPropertyName("vendor")]
    public string Vendor { get; init; } = "JALRIDEX";

    [JsonPropertyName("name")]
    public string Name { get; init; } = "Software Supply Chain";

    [JsonPropertyName("version")]
    public string? Version { get; init; } = typeof(Tool).Assembly.GetName().Version?.ToString();
}
