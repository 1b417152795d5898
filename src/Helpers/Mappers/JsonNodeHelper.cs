using System.Text.Json.Nodes;

namespace Jalridex.Mddso.Api.Helpers.Mappers;

/// <summary>
/// Small helpers for building JSON nodes of service payloads.
/// </summary>
public static class JsonNodeHelper
{
    /// <summary>
    /// A new empty JSON object ("{}"), so readers can index it without a null check.
    /// </summary>
    public static JsonNode GetEmptyJsonNode() => new JsonObject();
}
