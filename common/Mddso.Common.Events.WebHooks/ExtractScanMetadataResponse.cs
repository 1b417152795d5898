/*
 * Carries the scan target that a storage service read from a webhook payload back to the
 * requester.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.WebHooks;

/// <summary>
/// Reply to ExtractScanMetadataRequest: what to scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ExtractScanMetadataResponse() : RpcResponse
{
    /// <summary>
    /// Every field is a nullable string, so a reply can leave any of them unset and readers must
    /// check each one before use.
    /// </summary>
    public string? RepositoryId { get; init; }
    public string? RepositoryName { get; init; }
    public string? ReferenceName { get; init; }
    public string? Connection { get; init; }
    public string? Organization { get; init; }
    public string? PackageType { get; init; }
    public string? RepositoryType { get; init; }
    public string? ScanTargetPath { get; init; }
    public string? StorageType { get; init; }
}
