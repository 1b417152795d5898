namespace Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;

/// <summary>
/// Jira settings of an update after validation: trimmed addresses, and whether a new API key was
/// sent (a blank or still-masked key keeps the stored one).
/// </summary>
public sealed record ValidatedJiraDto
{
    public required string Name { get; init; }

    public required string BaseAddress { get; init; }

    public required string ProductAddress { get; init; }

    /// <summary>
    /// Null or blank keeps the stored user name.
    /// </summary>
    public string? Username { get; init; }

    /// <summary>
    /// Set only when <see cref="ApiKeyChanged"/>.
    /// </summary>
    public string? ApiKey { get; init; }

    public bool ApiKeyChanged { get; init; }
}
