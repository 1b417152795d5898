using System.Text.Json.Serialization;
using Mddso.Common.Helpers.Convertors;

namespace Mddso.Common.Models;

/// <summary>
/// Scan result of one file as the scanning engine's REST API returns it (<c>GET {core}/file/{dataId}</c>),
/// in the engine's snake_case JSON. Every section is optional: the engine leaves out the ones its workflow
/// did not run.
/// </summary>
public class CoreScanResultRest
{
    [JsonPropertyName("data_id")]
    public string? DataId { get; set; }

    [JsonPropertyName("file_id")]
    public string? FileId { get; set; }

    [JsonPropertyName("scan_results")]
    [JsonConverter(typeof(EngineJsonConverter<CoreScanResults>))]
    public CoreScanResults? ScanResults { get; set; }

    [JsonPropertyName("file_info")]
    [JsonConverter(typeof(EngineJsonConverter<CoreFileInfo>))]
    public CoreFileInfo? FileInfo { get; set; }

    [JsonPropertyName("process_info")]
    [JsonConverter(typeof(EngineJsonConverter<CoreProcessInfo>))]
    public CoreProcessInfo? ProcessInfo { get; set; }

    [JsonPropertyName("dlp_info")]
    [JsonConverter(typeof(EngineJsonConverter<DlpInfo>))]
    public DlpInfo? DlpInfo { get; set; }

    [JsonPropertyName("sbom_info")]
    [JsonConverter(typeof(EngineJsonConverter<SbomInfo>))]
    public SbomInfo? SbomInfo { get; set; }
}
