using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// Writes the export as tag-value text: a header line with the JSON-LD context, then one block per
/// element, separated by blank lines, of "tag: value" lines. Nested properties are joined with
/// "." (e.g. "externalIdentifier.identifier") and list values repeat their tag.
/// </summary>
public sealed class SpdxTagValueFormatter : ISpdxFormatter
{
    public string Format(SpdxExport spdxExport)
    {
        var root = SpdxJsonSerialization.ToNode(spdxExport).AsObject();
        var builder = new StringBuilder();

        if (root["@context"] is JsonValue context)
        {
            builder.Append("SPDXContext: ").AppendLine(Text(context));
        }

        foreach (var element in root["@graph"] as JsonArray ?? [])
        {
            builder.AppendLine();
            WriteNode(builder, string.Empty, element);
        }

        return builder.ToString();
    }

    public string GetContentType() => "text/spdx";

    private static void WriteNode(StringBuilder builder, string tag, JsonNode? node)
    {
        switch (node)
        {
            case null:
                break;
            case JsonObject jsonObject:
                foreach (var (key, value) in jsonObject)
                {
                    WriteNode(builder, tag.Length == 0 ? key : $"{tag}.{key}", value);
                }

                break;
            case JsonArray jsonArray:
                foreach (var item in jsonArray)
                {
                    WriteNode(builder, tag, item);
                }

                break;
            case JsonValue value:
                builder.Append(tag).Append(": ").AppendLine(Text(value));
                break;
        }
    }

    /// <summary>
    /// The value on one line: strings as they are, with line breaks escaped.
    /// </summary>
    private static string Text(JsonValue value)
    {
        var text = value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
        return text.Replace("\r", "\\r").Replace("\n", "\\n");
    }
}
