using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// The JSON-LD form of an SPDX export that every formatter starts from: camel-case property
/// names, enum values by name, null values left out.
/// </summary>
public static class SpdxJsonSerialization
{
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = true
    };

    /// <summary>
    /// The export as a JSON tree (an object with "@context" and "@graph").
    /// </summary>
    public static JsonNode ToNode(SpdxExport spdxExport)
    {
        ArgumentNullException.ThrowIfNull(spdxExport);
        return JsonSerializer.SerializeToNode(spdxExport, spdxExport.GetType(), Options)
               ?? throw new InvalidOperationException("The SPDX export serialized to null.");
    }
}
