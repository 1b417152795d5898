using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// Writes the JSON-LD tree of the export as block-style YAML: objects as "key: value" lines,
/// arrays as "- item" lines, every string double-quoted so no value is misread.
/// </summary>
public sealed class SpdxYamlFormatter : ISpdxFormatter
{
    private const int IndentSize = 2;

    public string Format(SpdxExport spdxExport)
    {
        var builder = new StringBuilder();
        WriteObject(builder, SpdxJsonSerialization.ToNode(spdxExport).AsObject(), 0);
        return builder.ToString();
    }

    public string GetContentType() => "application/yaml";

    private static void WriteObject(StringBuilder builder, JsonObject jsonObject, int indent)
    {
        // Only the root can reach this branch empty, because nested empty objects go to Scalar and
        // are written inline as "{}".
        if (jsonObject.Count == 0)
        {
            builder.Append(' ', indent).AppendLine("{}");
            return;
        }

        foreach (var (key, value) in jsonObject)
        {
            // Keys are quoted as well, so a key such as "@context", whose leading "@" YAML
            // reserves, is still a valid key.
            builder.Append(' ', indent).Append(Quote(key)).Append(':');
            WriteValueAfterKey(builder, value, indent);
        }
    }

    private static void WriteArray(StringBuilder builder, JsonArray jsonArray, int indent)
    {
        foreach (var item in jsonArray)
        {
            builder.Append(' ', indent).Append('-');
            switch (item)
            {
                // The first key goes on the dash line and later keys are indented by IndentSize.
                // For example, [{"a":1,"b":2}] at indent 0 becomes `- "a": 1` followed by `  "b":
                // 2`, and values nested under those keys start at indent 4.
                case JsonObject { Count: > 0 } itemObject:
                {
                    // The first key goes on the dash line, the others line up under it.
                    var first = true;
                    foreach (var (key, value) in itemObject)
                    {
                        if (!first)
                        {
                            builder.Append(' ', indent + IndentSize);
                        }
                        else
                        {
                            builder.Append(' ');
                        }

                        builder.Append(Quote(key)).Append(':');
                        WriteValueAfterKey(builder, value, indent + IndentSize);
                        first = false;
                    }

                    break;
                }
                // A non-empty nested array leaves its dash alone on the line, so [[1,2]] becomes
                // "-", then "  - 1" and "  - 2".
                case JsonArray { Count: > 0 } nested:
                    builder.AppendLine();
                    WriteArray(builder, nested, indent + IndentSize);
                    break;
                // This branch covers leaves, nulls and empty containers, so an empty object or
                // array inside a list is written as "- {}" or "- []".
                default:
                    builder.Append(' ').AppendLine(Scalar(item));
                    break;
            }
        }
    }

    private static void WriteValueAfterKey(StringBuilder builder, JsonNode? value, int indent)
    {
        switch (value)
        {
            // Only non-empty containers open a new indented block. Empty ones fall through to
            // Scalar and stay on the key's line, as in `"x": []`.
            case JsonObject { Count: > 0 } nestedObject:
                builder.AppendLine();
                WriteObject(builder, nestedObject, indent + IndentSize);
                break;
            case JsonArray { Count: > 0 } nestedArray:
                builder.AppendLine();
                WriteArray(builder, nestedArray, indent + IndentSize);
                break;
            default:
                builder.Append(' ').AppendLine(Scalar(value));
                break;
        }
    }

    /// <summary>
    /// Null and booleans become the YAML words null, true and false. Numbers keep their JSON text,
    /// for example 42 or 1.5, which YAML reads as numbers. Strings are always quoted, so text such
    /// as "true" stays a string.
    /// </summary>
    private static string Scalar(JsonNode? node) => node switch
    {
        null => "null",
        JsonObject => "{}",
        JsonArray => "[]",
        JsonValue value when value.GetValueKind() == JsonValueKind.String => Quote(value.GetValue<string>()),
        JsonValue value when value.GetValueKind() is JsonValueKind.True or JsonValueKind.False =>
            value.GetValue<bool>() ? "true" : "false",
        JsonValue value => Convert.ToString(value.ToJsonString(), CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// A YAML double-quoted scalar; JSON string escaping is valid YAML escaping.
    /// </summary>
    private static string Quote(string text) => JsonSerializer.Serialize(text);
}
