namespace Mddso.Common.Data.Entities;

/// <summary>
/// A password-reset token mailed to a user (table <c>password_reset_tokens</c>), valid between
/// StartValidityTime and EndValidityTime (UTC).
/// </summary>
public class PasswordResetToken
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string UserId { get; set; } = string.Empty;

    public string SecureToken { get; set; } = string.Empty;

    public DateTime StartValidityTime { get; set; }

    public DateTime EndValidityTime { get; set; }
}
