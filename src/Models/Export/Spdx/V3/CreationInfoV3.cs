using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// SPDX 3 creation information shared by every element: when, by whom and with which tools the
/// document was made. Elements point at it by its blank-node <see cref="Id"/>.
/// </summary>
public record CreationInfoV3 : ElementV3
{
    /// <summary>
    /// Blank-node id, e.g. "_:b0".
    /// </summary>
    [JsonPropertyName("@id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// UTC time as "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    public required string Created { get; init; }

    public required string SpecVersion { get; init; }

    /// <summary>
    /// SPDX ids of the agents (persons) that created the document.
    /// </summary>
    public List<string> CreatedBy { get; init; } = [];

    /// <summary>
    /// SPDX ids of the tools used.
    /// </summary>
    public List<string>? CreatedUsing { get; set; }
}
