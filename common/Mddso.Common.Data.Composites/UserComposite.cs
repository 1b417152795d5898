/*
 * Immutable snapshot of a user row, including password hash, salt and algorithm and the
 * login-throttling fields. FromEntity fills every property from the entity one to one.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Composites;

/// <summary>
/// A user as read from the database (and as carried in user-management replies).
/// </summary>
public record UserComposite
{
    public string Id { get; init; } = string.Empty;

    public string UserName { get; init; } = string.Empty;

    public string Email { get; init; } = string.Empty;

    public string FullName { get; init; } = string.Empty;

    public UserRole Role { get; init; }

    public string? PasswordHash { get; init; }

    public string? PasswordSalt { get; init; }

    public string? PasswordHashAlgorithm { get; init; }

    public TimeSpan IncrementalLoginDelay { get; init; }

    /// <summary>
    /// Defaults to DateTime.MinValue instead of null, so any comparison against a recent time
    /// treats an unset value as long past.
    /// </summary>
    public DateTime FailedLoginDate { get; init; } = DateTime.MinValue;

    public bool ShowTutorial { get; init; }

    public string? TenantId { get; init; }

    /// <summary>
    /// Pure copy with no checks; null strings on the entity pass through unchanged despite the
    /// empty-string defaults above.
    /// </summary>
    public static UserComposite FromEntity(User user) => new()
    {
        Id = user.Id,
        UserName = user.UserName,
        Email = user.Email,
        FullName = user.FullName,
        Role = user.Role,
        PasswordHash = user.PasswordHash,
        PasswordSalt = user.PasswordSalt,
        PasswordHashAlgorithm = user.PasswordHashAlgorithm,
        IncrementalLoginDelay = user.IncrementalLoginDelay,
        FailedLoginDate = user.FailedLoginDate,
        ShowTutorial = user.ShowTutorial,
        TenantId = user.TenantId
    };
}
