/*
 * Decides whether a webhook body is a setup test ping by switching on the storage's vendor type.
 * GitHub and JFrog bodies are deserialized with web JSON defaults and checked for fixed marker
 * values; any other vendor returns false. Deserialization errors are logged at debug level and
 * treated as not a test.
 */
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Models.Webhooks;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Helpers.Webhook;

/// <summary>
/// Detects and ignores intentional test webhooks sent by external systems during setup.
/// </summary>
public static class TestWebhookHelper
{
    public static bool IsTestWebhook(
        NewStorage? storage,
        string requestBody,
        ILogger logger)
    {
        // A null storage makes the switch value null, which falls to the discard arm and returns
        // false.
        return storage?.StorageType.VendorType switch
        {
            StorageVendorType.GitHub => IsGitHubTestWebhook(requestBody, logger),
            StorageVendorType.Jfrog => IsJfrogTestWebhook(requestBody, logger),
            _ => false
        };
    }

    private static bool IsJfrogTestWebhook(
        string requestBody,
        ILogger logger)
    {
        try
        {
            JFrogArtifactDeployedEvent? webhookEvent = JsonSerializer.Deserialize<JFrogArtifactDeployedEvent>(
                requestBody,
                JsonSerializerOptions.Web);

            JFrogArtifactData? artifact = webhookEvent?.Data;

            // Only an artifact matching every sample value and a size of zero counts as a test; a
            // single differing field means a real deployment event.
            return artifact is not null &&
                   artifact.Name == "sample.txt" &&
                   artifact.RepoKey == "sample_repo" &&
                   artifact.Path == "sample_dir/sample.txt" &&
                   artifact.Sha256 == "sample_checksum" &&
                   artifact.Size == 0;
        }
        catch (Exception ex)
        {
            logger.LogDebug(
                "Could not deserialize test JFrog webhook request: {Message}",
                ex.Message);

            return false;
        }
    }

    private static bool IsGitHubTestWebhook(
        string requestBody,
        ILogger logger)
    {
        try
        {
            GitHubWebhookEvent? webhookEvent = JsonSerializer.Deserialize<GitHubWebhookEvent>(
                requestBody,
                JsonSerializerOptions.Web);

            // A body counts as a test when it has a non-empty zen string and a positive hook id;
            // e.g. a hook id of 0 gives false.
            return webhookEvent is not null &&
                   !string.IsNullOrEmpty(webhookEvent.Zen) &&
                   webhookEvent.HookId > 0;
        }
        catch (Exception ex)
        {
            logger.LogDebug(
                "Could not deserialize test GitHub webhook request: {Message}",
                ex.Message);

            return false;
        }
    }
}
