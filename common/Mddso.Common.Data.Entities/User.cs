using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// A user account (table <c>users</c>). The password columns are written by user management;
/// PasswordHashAlgorithm names the algorithm PasswordHasher used.
/// </summary>
public class User
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string UserName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string FullName { get; set; } = string.Empty;

    public UserRole Role { get; set; }

    public string? PasswordHash { get; set; }

    public string? PasswordSalt { get; set; }

    public string? PasswordHashAlgorithm { get; set; }

    /// <summary>
    /// Current lockout step after failed sign-ins; zero when not locked.
    /// </summary>
    public TimeSpan IncrementalLoginDelay { get; set; }

    /// <summary>
    /// Time of the last failed sign-in (UTC); DateTime.MinValue when none.
    /// </summary>
    public DateTime FailedLoginDate { get; set; } = DateTime.MinValue;

    public bool ShowTutorial { get; set; } = true;

    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
