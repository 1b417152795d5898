/*
 * Carries the outcome of a start-scan request. On success it also echoes the request and workflow
 * details alongside the created scan IDs; on error it usually holds only the result, message and
 * key from the base type.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartScan;

[Serializable]
public class StartScanCommandResponse : HandlerResponse
{
    /// <summary>
    /// Only ScanIds carries this attribute, so System.Text.Json leaves it out of error responses
    /// where it is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<string>? ScanIds { get; set; }

    public IEnumerable<string>? ReferencesUsedForScanning { get; set; }

    public ProtocolType? ProtocolType { get; set; }

    public string? RepositoryId { get; set; }

    public string? RepositoryName { get; set; }

    public string? ServiceId { get; set; }

    public string? StorageName { get; set; }

    public string? WorkflowId { get; set; }

    public string? WorkflowName { get; set; }

    public string? TriggerEvent { get; set; }

    public string? TriggerBy { get; set; }
}
