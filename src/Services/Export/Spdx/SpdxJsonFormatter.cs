using System.Text.Json;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// Writes the export as SPDX 3 JSON-LD, the format the SPDX 3 specification defines.
/// </summary>
public sealed class SpdxJsonFormatter : ISpdxFormatter
{
    public string Format(SpdxExport spdxExport) =>
        JsonSerializer.Serialize(spdxExport, spdxExport.GetType(), SpdxJsonSerialization.Options);

    public string GetContentType() => "application/json";
}
