namespace Mddso.Common.Logging.Models;

/// <summary>
/// The user an audit entry is written for.
/// </summary>
public sealed record AuditUser
{
    public string? UserId { get; init; }

    public string? UserName { get; init; }
}
