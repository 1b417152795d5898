using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// Writes the JSON-LD tree of the export as XML under a root "spdx" element: each property becomes
/// an element of the same name (JSON-LD keywords such as "@graph" lose the "@"), each array entry
/// an "item" element.
/// </summary>
public sealed class SpdxXmlFormatter : ISpdxFormatter
{
    public string Format(SpdxExport spdxExport)
    {
        var root = new XElement("spdx");
        AddContent(root, SpdxJsonSerialization.ToNode(spdxExport));
        var document = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        return document.Declaration + Environment.NewLine + document.Root!.ToString(SaveOptions.None);
    }

    public string GetContentType() => "application/xml";

    private static void AddContent(XElement parent, JsonNode? node)
    {
        switch (node)
        {
            case null:
                break;
            case JsonObject jsonObject:
                foreach (var (key, value) in jsonObject)
                {
                    var child = new XElement(ElementName(key));
                    AddContent(child, value);
                    parent.Add(child);
                }

                break;
            case JsonArray jsonArray:
                foreach (var item in jsonArray)
                {
                    var child = new XElement("item");
                    AddContent(child, item);
                    parent.Add(child);
                }

                break;
            case JsonValue value:
                parent.Value = value.GetValueKind() == JsonValueKind.String
                    ? value.GetValue<string>()
                    : value.ToJsonString();
                break;
        }
    }

    private static string ElementName(string key)
    {
        var name = key.TrimStart('@');
        return XmlConvert.EncodeLocalName(string.IsNullOrEmpty(name) ? "property" : name);
    }
}
