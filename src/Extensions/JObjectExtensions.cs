/*
 * Converts a JsonObject to a separate JsonNode by serializing it to text and parsing it again.
 */
using System.Text.Json.Nodes;

namespace Jalridex.Mddso.Api.Extensions;

public static class JObjectExtensions
{
    internal static JsonNode ToJsonNode(this JsonObject jObject) => JsonNode.Parse(jObject.ToString());
}
