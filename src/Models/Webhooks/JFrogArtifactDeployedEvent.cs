/*
 * Binds a JFrog artifact-deployed webhook: domain and event type strings plus a data object
 * describing the deployed artifact.
 */
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Webhooks;

internal class JFrogArtifactDeployedEvent
{
    [JsonPropertyName("domain")]
    public required string Domain { get; set; }

    [JsonPropertyName("event_type")]
    public required string EventType { get; set; }

    [JsonPropertyName("data")]
    public required JFrogArtifactData Data { get; set; }
}

internal class JFrogArtifactData
{
    [JsonPropertyName("repo_key")]
    public required string RepoKey { get; set; }

    [JsonPropertyName("path")]
    public required string Path { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// The SHA-256 digest stays a plain string.
    /// </summary>
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; set; }

    /// <summary>
    /// Size binds to int, so a JSON value above int.MaxValue fails deserialization.
    /// </summary>
    [JsonPropertyName("size")]
    public required int Size { get; set; }
}
