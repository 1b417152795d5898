// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A password-reset token: valid strictly between StartValidityTime and EndValidityTime (UTC).
/// </summary>
[Serializable]
public class ResetTokenDto
{
    public string UserId { get; set; } = string.Empty;
    public string SecureToken { get; set; } = string.Empty;
    public DateTime StartValidityTime { get; set; }
    public DateTime EndValidityTime { get; set; }
}
