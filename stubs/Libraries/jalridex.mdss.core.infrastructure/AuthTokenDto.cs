// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A token issued to a user (e.g. a refresh token) as user management hands it out.
/// </summary>
[Serializable]
public class AuthTokenDto
{
    public string Id { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public AuthTokenType TokenType { get; set; }
    public string TokenString { get; set; } = string.Empty;

    /// <summary>
    /// Expiry time (UTC).
    /// </summary>
    public DateTime Expires { get; set; }
}
