using Jalridex.Mddso.Api.Dtos.Settings;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;

/// <summary>
/// Checks of a Jira connection update, for <see cref="UpdateJiraConnectionByIdCommandHandler"/>.
/// (The handler calls them as SettingsHelper.*; the shared Helpers.SettingsHelper has no such
/// members and cannot be extended, so they live here, in the handler's own namespace, where its
/// name lookup finds them first.) Both throw on failure.
/// </summary>
internal static class SettingsHelper
{
    /// <summary>
    /// Prefix of a masked API key as the connection queries return it.
    /// </summary>
    private const string MaskedApiKeyPrefix = "**********-";

    /// <summary>
    /// Name, base address and product address are required; both addresses must be absolute
    /// http(s) URLs. An API key that is blank or still masked counts as unchanged. Throws
    /// <see cref="ArgumentException"/> naming the first invalid field.
    /// </summary>
    public static ValidatedJiraDto ValidateJiraDto(JiraDto jiraDto)
    {
        ArgumentNullException.ThrowIfNull(jiraDto);

        if (string.IsNullOrWhiteSpace(jiraDto.Name))
        {
            throw new ArgumentException("Jira name is required.", nameof(jiraDto));
        }

        var baseAddress = RequireHttpUrl(jiraDto.BaseAddress, "base address");
        var productAddress = RequireHttpUrl(jiraDto.ProductAddress, "product address");

        var apiKeyChanged = !string.IsNullOrWhiteSpace(jiraDto.ApiKey)
                            && !jiraDto.ApiKey.StartsWith(MaskedApiKeyPrefix, StringComparison.Ordinal);

        return new ValidatedJiraDto
        {
            Name = jiraDto.Name.Trim(),
            BaseAddress = baseAddress,
            ProductAddress = productAddress,
            Username = string.IsNullOrWhiteSpace(jiraDto.Username) ? null : jiraDto.Username.Trim(),
            ApiKey = apiKeyChanged ? jiraDto.ApiKey : null,
            ApiKeyChanged = apiKeyChanged
        };
    }

    /// <summary>
    /// Tests the new credentials against the Jira server when a new API key and a user name were
    /// sent (without them there is nothing new to test). Throws
    /// <see cref="InvalidOperationException"/> when the server refuses them.
    /// </summary>
    public static async Task ValidateJiraConnectionAsync(IJiraApiHelper jiraApiHelper, ValidatedJiraDto jiraDto,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(jiraApiHelper);
        ArgumentNullException.ThrowIfNull(jiraDto);

        if (!jiraDto.ApiKeyChanged || string.IsNullOrWhiteSpace(jiraDto.Username))
        {
            return;
        }

        var candidate = new global::Mddso.Common.Data.Entities.Jira
        {
            Name = jiraDto.Name,
            ApiKey = jiraDto.ApiKey!,
            BaseAddress = jiraDto.BaseAddress,
            ProductAddress = jiraDto.ProductAddress,
            Username = jiraDto.Username
        };

        if (!await jiraApiHelper.IsJiraConnectionValid(candidate, cancellationToken))
        {
            throw new InvalidOperationException($"Invalid Jira connection: {jiraDto.BaseAddress} refused the credentials.");
        }
    }

    private static string RequireHttpUrl(string? value, string field)
    {
        var trimmed = value?.Trim() ?? string.Empty;
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException($"Jira {field} must be an absolute http or https URL.", field);
        }

        return trimmed;
    }
}
