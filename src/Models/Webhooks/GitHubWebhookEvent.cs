/*
 * Binds the JSON body of a GitHub webhook by its snake_case keys; because every member is
 * required, deserialization fails when zen, hook_id, hook or repository is absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Webhooks;

[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
internal class GitHubWebhookEvent
{
    [JsonPropertyName("zen")]
    public required string Zen { get; init; }

    [JsonPropertyName("hook_id")]
    public required long HookId { get; init; }

    [JsonPropertyName("hook")]
    public required GitHubHookData Hook { get; init; }

    [JsonPropertyName("repository")]
    public required GitHubRepository Repository { get; init; }
}

/// <summary>
/// Nested hook object; only its numeric id is read.
/// </summary>
[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
internal class GitHubHookData
{
    [JsonPropertyName("id")]
    public required long Id { get; init; }
}

/// <summary>
/// Nested repository object; unmapped JSON fields are ignored, so only the id is kept.
/// </summary>
[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
internal class GitHubRepository
{
    [JsonPropertyName("id")]
    public required long Id { get; init; }
}
