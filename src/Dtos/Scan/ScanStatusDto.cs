/*
 * Scan outcomes and states, serialized to JSON by member name.
 */
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ScanStatusDto
{
    Scanned,
    Skipped,
    Scanning,
    Canceled,
    Failed
}
